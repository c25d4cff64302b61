namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Patch levels of the provider's serialization version (see [Versionable] on
    /// AssignDatabaseProvider).
    /// </summary>
    internal static class AssignDatabaseSerializationVersion
    {
        /// <summary>
        /// From this patch level on, the database mapping configuration is stored.
        /// </summary>
        public const int PATCH_V2 = 2;
    }
}
