// Stand-in for the publisher's BellaLio SDK: quitting the app goes through Application.Quit.
namespace BellaLio
{
    public static class BellaLio
    {
        public static void ApplicationQuit()
        {
            UnityEngine.Application.Quit();
        }
    }
}
