using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class SignInTests : WorkshopTest
{
    [Fact]
    public void WrongPasswordShowsTheServersErrorAndTheRightOneOpensTheSetPicker()
    {
        Assert.Contains("Sign in to get started", Screen);
        SignIn("nope");
        Assert.Contains("Invalid username or password", Screen);
        SignIn();
        Assert.Contains("Welcome, builder", Screen);
        Assert.Contains("No sets found", Screen);
    }
}
