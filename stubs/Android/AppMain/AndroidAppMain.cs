// Stands in for Android starting an app's process: `dotnet run` on an app project hands its assembly to the launcher.
internal static class AndroidAppMain
{
    static void Main(string[] args) => Android.Emulator.Phone.RunConsole(typeof(AndroidAppMain).Assembly, args);
}
