namespace Common
{
    public class Config
    {
        /// <summary>
        /// When false the fix only walks the checked items without deleting or killing anything.
        /// </summary>
        public static bool EnableFixing = true;
    }
}
