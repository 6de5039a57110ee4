// Stand-in for the NativeShare asset (the old static "unity-native-sharing" API): the system share sheet.
// Headless, sharing prints the file that would be shared.
using System;

public static class NativeShare
{
    public static void Share(string body, string filePath, string url, string subject, string mimeType, bool chooser, string chooserText = "Select sharing app")
    {
        Console.WriteLine("Share " + filePath + " (" + mimeType + ")");
    }
}
