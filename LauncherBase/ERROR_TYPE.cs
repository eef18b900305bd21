namespace LauncherBase
{
    /// <summary>
    /// Each number is a row of the language table that holds the message.
    /// </summary>
    public enum ERROR_TYPE
    {
        ERROR_TYPE_100 = 100,
        CORRUPT_LAUNCHER_REG = 101,
        CORRUPT_REG_LOAD = 102,
        UPDATE_FILE_CORRUPTED = 103,
        API_CONNECT_FAILED = 104,
        LAUNCHER_VERSION_OLD = 105,
        UPDATE_DOWNLOAD_FAILED = 106
    }
}
