/// <summary>
/// Plain data holder pairing an id, filename and path with a user id.
/// </summary>
public class MeshToImport
{
    public int id;
    public string filename;
    public int userId;
    public string path;

}
