// Stand-in for the upload service (image and file hosts) that tools hand their results to: no such
// service can be reached here. It writes the data to an "uploads" folder in the data folder and returns
// the path of the file as the "URL".
namespace VelveVik.Stubs;

public static class Uploader
{
    public static string Upload(string dataFolder, string fileName, byte[] data)
    {
        string folder = Path.Combine(dataFolder, "uploads");
        Directory.CreateDirectory(folder);
        string name = Path.GetFileNameWithoutExtension(fileName), extension = Path.GetExtension(fileName);
        string path = Path.Combine(folder, fileName);
        for (int counter = 1; File.Exists(path); counter++)
        {
            path = Path.Combine(folder, $"{name}_{counter}{extension}");
        }

        File.WriteAllBytes(path, data);
        return path;
    }
}
