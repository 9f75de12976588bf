namespace Data
{
    // Declared by DataContext for parts of the program outside the one-click scan and fix.
    public class MainDS : System.Data.DataSet
    {
    }

    public class ProcessInfo
    {
    }

    public class RestorePoint
    {
    }

    public class RegistryEntry
    {
    }
}
