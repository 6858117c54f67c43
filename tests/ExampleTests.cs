using System;
using System.IO;
using Example;
using Xunit;

namespace GarteNo.Tests
{
    /// <summary>
    /// The README's example, started as the launcher starts it, with the sample data.
    /// </summary>
    public class ExampleTests
    {
        /// <summary>
        /// The example's account signs in under the example's options: the shell's circle menu with the Mojo and
        /// Chunks tiles beside the shell's, each opening its page; its Log out signs out.
        /// </summary>
        [Fact]
        public void TheExampleSignsInAndItsMojoAndChunksTilesOpenTheirPages()
        {
            using (AppHarness app = new AppHarness(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample-data.json"))))
            {
                app.SignIn(new ExampleOptions(), "example", "examplepass");
                app.WaitFor("Chunks");
                app.Shows("Messages");
                app.Shows("Career Pathway");

                app.TapTile("Mojo");
                app.WaitFor("(Mojo)");
                app.Run("back");
                app.TapTile("Chunks");
                app.WaitFor("(Chunks)");

                // The menu's Log out footer signs out to the sign-in page, and the account signs in again.
                app.Run("back");
                app.Tap("Log out");
                app.Run("answer Yes");
                app.WaitFor("(Login)");
                app.Run("type " + app.Item("Username") + " example");
                app.Run("type " + app.Item("Password") + " examplepass");
                app.Run("tap " + app.Item("Sign in"));
                app.WaitFor("Chunks");
            }
        }
    }
}
