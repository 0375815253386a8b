namespace Terminal.Mac
{
    class Program
    {
        /// <summary>
        /// The main game entry point.
        /// </summary>
        static void Main(string[] args)
        {
            // Command-line arguments are ignored; Main ends when Run returns.
            Game.Run();
        }
    }
}
