// Stand-in for the process entry Android's build gives every app: it starts the MainLauncher activity.
static class Program
{
    static int Main(string[] args) => Headless.Launcher.Run(args, typeof(Program).Assembly);
}
