// Starts WeldeVio Workshop headless: builds the scene, then reads typed commands (see README).
using UnityEngine;

public static class Program
{
    public static int Main()
    {
        WorkshopScene.Build();
        Headless.Run();
        return 0;
    }
}
