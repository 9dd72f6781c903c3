/*
 * Shows a LoaderPage as the first main page and keeps the screen size and a NavigationPage in
 * static fields.
 */
namespace QuadaLix
{
    public class App : Application
    {
        public static int ScreenWidth;
        public static int ScreenHeight;
        public static NavigationPage NavModal;

        public App()
        {
            MainPage = new LoaderPage();
        }
    }
}
