namespace Data.UninstallManager
{
    // Declared by DataContext for the uninstall list, outside the one-click scan and fix.
    public class ProgramInfo
    {
    }
}
