namespace ARKineMan.AugmentedReality
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            new Game1().Run();
        }
    }
}
