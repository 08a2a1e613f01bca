/*
 * Covers start-up and sign-in: the update check and installer download, an unreachable server,
 * password and browser sign-in, and a remembered session. Restart gives each case a fresh server
 * with its own options and starts the program against it.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class StartAndAccountTests : WorkshopTest
{
    [Fact]
    public async Task AnOlderProgramDownloadsTheInstallerThenOffersRetryManualDownloadAndQuitWhenItCannotLaunch()
    {
        Directory.CreateDirectory(Data);
        string installer = Path.Combine(Data, "setup.exe");
        // A 300000-byte file of zeros is served as the installer.
        File.WriteAllBytes(installer, new byte[300000]);
        await Restart(new WorkshopServerOptions { MinimumVersion = "v9.0.0", InstallerFile = installer });

        // The installer is saved under the temporary cache path byte for byte. Launching it then
        // fails, and the update screen stays in place of the login screen.
        Assert.Equal(File.ReadAllBytes(installer), File.ReadAllBytes(Path.Combine(Application.temporaryCachePath, "WeldeVio-WorkshopSetup.exe")));
        Shows("Update Failed");
        Shows("Failed to launch installer");
        Assert.DoesNotContain("Sign in to get started", Screen);
        Headless.Click("Download Manually");
        Assert.Contains("https://www.workshop-updates.example/workshop", Headless.OpenedUrls);
        Headless.Click("Quit");
        Assert.True(Headless.QuitRequested);
    }

    [Theory]
    [InlineData("v1.0.0", WorkshopUpdater.UpdateState.UpToDate)]
    [InlineData("v0.9.12", WorkshopUpdater.UpdateState.UpToDate)]
    [InlineData("1.0.1", WorkshopUpdater.UpdateState.Error)]
    [InlineData("v1.1", WorkshopUpdater.UpdateState.Error)]
    [InlineData("v1.0.0.1", WorkshopUpdater.UpdateState.Error)]
    public async Task AnUpdateIsRequiredOnlyWhenTheServersTagIsNewer(string tag, WorkshopUpdater.UpdateState state)
    {
        // Error here means the tag was judged newer and the download failed. These options name no
        // installer file, so the server answers 404.
        await Restart(new WorkshopServerOptions { MinimumVersion = tag });
        Assert.Equal(state, WorkshopUpdater.instance.State);
        if (state == WorkshopUpdater.UpdateState.Error) Shows("Download failed: HTTP/1.1 404");
    }

    [Fact]
    public async Task AnUnreachableServerStillShowsTheLoginScreen()
    {
        WorkshopServer gone = Server;
        // A live server is kept in Server for teardown to dispose of. The program itself is
        // pointed at the dead server's URL.
        Server = await WorkshopServer.StartAsync(new WorkshopServerOptions());
        await gone.DisposeAsync();
        System.Environment.SetEnvironmentVariable("WELDEVIO_API_URL", gone.Url);
        Start();
        Shows("Sign in to get started");
    }

    [Fact]
    public void WrongPasswordShowsTheServersErrorEmptyFieldsDoNothingAndTheRightOneOpensTheSetPicker()
    {
        Headless.Type(After("Username"), "builder");
        // With the password left empty, Sign In starts nothing and sets no error.
        Headless.Click("Sign In");
        Assert.False(WeldeVioAuth.instance.IsLoggingIn);
        Assert.Equal("", WeldeVioAuth.instance.LoginError);
        SignIn("nope");
        // The text shown is the server's own error message.
        Shows("Invalid username or password");
        SignIn();
        Shows("Welcome, builder");
        Shows("No sets found");
    }

    [Fact]
    public async Task SignInViaBrowserOpensThePageAndWaitsUntilItIsApproved()
    {
        Headless.Click("Sign In via Browser");
        string page = Headless.OpenedUrls.Single();
        Shows("Waiting for sign-in in your browser");
        // Unapproved after five waited seconds, the sign-in screen is on show again.
        Headless.Wait(5);
        Shows("Sign in to get started");

        // Approving is done by posting the credentials to the opened page, as a browser would.
        Assert.Contains("Signed in", await Post(page, ("username", "builder"), ("password", "bricks123")));
        Headless.Wait(3);
        Shows("Welcome, builder");

        Headless.Click("Logout");
        Headless.Click("Sign In via Browser");
        SignIn();
        Headless.Wait(3);
        Shows("Welcome, builder");
    }

    [Fact]
    public void ASavedSessionSkipsTheLoginUntilLogoutAndQuitEndsTheProgram()
    {
        SignIn();
        // Reset and rebuild without clearing the data folder, so the saved session is still there.
        // After one frame the program is still checking that session.
        Headless.Reset();
        WorkshopScene.Build();
        Headless.Frame();
        Assert.Equal("Checking saved session...", WeldeVioAuth.instance.LoginStatus);
        Headless.Settle(60);
        Shows("Welcome, builder");

        Headless.Click("Logout");
        Shows("Sign in to get started");
        // After logout a fresh start no longer skips the login.
        Start();
        Shows("Sign in to get started");
        Headless.Click("Quit");
        Assert.True(Headless.QuitRequested);
    }
}
