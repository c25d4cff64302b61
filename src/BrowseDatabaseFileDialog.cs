/*
 * Lets the user pick database files whose type suits a given bus. The constructor turns the bus
 * type into an open-file dialog filter and a list of accepted extensions. Both browse methods show
 * the dialog with that filter and pass every chosen path through CheckFile, which applies the
 * extension list on its own, apart from the filter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Vector.CANalyzer.BasicTypes;
using Vector.COMdbLib;

namespace Vector.CANalyzer.AssignDB
{
    class BrowseDatabaseFileDialog
    {
        /// <summary>
        /// Filter in the "description|patterns" form OpenFileDialog expects, fixed per bus type by
        /// the constructor.
        /// </summary>
        private String mFilter;
        /// <summary>
        /// Extensions CheckFile compares against; this list, not the filter, decides whether a
        /// chosen file is accepted.
        /// </summary>
        private List<String> mFileExtensions;

        public BrowseDatabaseFileDialog(BusType bt)
        {
            mFileExtensions = new List<string>();
            // CAN, FlexRay and Ethernet accept XML, ARXML and DBC; MOST and WLAN accept XML and
            // DBC; LIN only LDF; the five buses grouped at the DBC case only DBC.
            switch (bt)
            {
                case BusType.bus_flexray:
                    mFilter = String.Format("{0} (*.xml;*.arxml;*.dbc)|*.xml;*.arxml;*.dbc", TextResources.TEXT_FLEXRAY_DB_FILES);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_XML);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_ARXML);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_DBC);
                    break;
                case BusType.bus_most:
                    mFilter = String.Format("{0} (*.xml;*.dbc)|*.xml;*.dbc", TextResources.TEXT_MOST_DB_FILES);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_XML);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_DBC);
                    break;
                case BusType.bus_can:
                    mFilter = String.Format("{0} (*.xml;*.arxml;*.dbc)|*.xml;*.arxml;*.dbc", TextResources.TEXT_CAN_DB_FILES);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_DBC);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_ARXML);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_XML);
                    break;
                case BusType.bus_J1587:
                case BusType.bus_LINScript:
                case BusType.bus_SAEJ2054:
                case BusType.bus_VAST:
                case BusType.bus_DiagScript:
                    mFilter = String.Format("{0} (*.dbc)|*.dbc", TextResources.TEXT_DBC_DB_FILE);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_DBC);
                    break;
                case BusType.bus_lin:
                    mFilter = String.Format("{0} (*.ldf)|*.ldf", TextResources.TEXT_LIN_DB_FILES);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_LDF);
                    break;
                case BusType.bus_ethernet:
                    mFilter = String.Format("{0} (*.xml;*.arxml;*.dbc)|*.xml;*.arxml;*.dbc", TextResources.TEXT_ETHERNET_DB_FILES);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_XML);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_ARXML);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_DBC);
                    break;
                case BusType.bus_wlan:
                    mFilter = String.Format("{0} (*.xml;*.dbc)|*.xml;*.dbc", TextResources.TEXT_WLAN_DB_FILES);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_XML);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_DBC);
                    break;
                default:
                    // Fallback for any bus type not listed above, offering all four file types.
                    mFilter = String.Format("{0} (*.ldf;*.dbc;*.xml;*.arxml)|*.ldf;*.dbc;*.xml;*.arxml", TextResources.TEST_SUPPORTED_DB_FILES);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_LDF);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_DBC);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_XML);
                    mFileExtensions.Add(DBConst.FILE_EXTENSION_ARXML);
                    break;
            }
        }

        /// <summary>
        /// Returns the chosen path, or an empty string when the dialog is cancelled or the file
        /// fails CheckFile, so callers test for "" rather than null.
        /// </summary>
        public String BrowseDatabaseFile()
        {
            OpenFileDialog dlgOpenFile = new OpenFileDialog();
            dlgOpenFile.Filter = mFilter;
            dlgOpenFile.Multiselect = false;
            dlgOpenFile.CheckFileExists = true;
            if (dlgOpenFile.ShowDialog() == DialogResult.OK && CheckFile(dlgOpenFile.FileName))
            {
                return dlgOpenFile.FileName;
            }
            return "";
        }

        /// <summary>
        /// Rejected files are dropped one by one, so the array may hold fewer paths than were
        /// chosen, and it is empty on cancel.
        /// </summary>
        public String[] BrowseDatabaseFiles()
        {
            OpenFileDialog dlgOpenFile = new OpenFileDialog();
            dlgOpenFile.Filter = mFilter;
            dlgOpenFile.Multiselect = true;
            dlgOpenFile.CheckFileExists = true;
            List<String> filePathList = new List<string>();
            if (dlgOpenFile.ShowDialog() == DialogResult.OK)
            {
                foreach (string fileName in dlgOpenFile.FileNames)
                {
                    if (CheckFile(fileName))
                    {
                        filePathList.Add(fileName);
                    }
                }
            }
            return filePathList.ToArray();
        }

        /// <summary>
        /// Accepts a path only if the file exists and its lowercased extension equals one list
        /// entry exactly. FileInfo.Extension includes the leading dot, so Net.ARXML yields
        /// ".arxml", and entries match only in that same form.
        /// </summary>
        private bool CheckFile(string filePath)
        {
            System.IO.FileInfo dbFileInfo = new System.IO.FileInfo(filePath);
            if (!dbFileInfo.Exists)
            {                
                // A missing file is refused without a message; only a wrong extension shows one.
                return false;
            }
            foreach (String fileExtension in mFileExtensions)
            { 
                if (dbFileInfo.Extension.ToLower() == fileExtension)
                {
                    return true;
                }
            }
            // Shown once per rejected file, so a multi-selection with several wrong files raises
            // several boxes.
            MessageBox.Show(TextResources.MSG_FILETYPE_INVALID, TextResources.MSG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
    }
}
