/// <summary>
/// One COM add-in as <see cref="ComAddInScanner"/> reads it from the registry: its ProgID,
/// its author, keywords, version and description, the class id looked up for the description, and
/// whether it came from the current-user hive.
/// </summary>
internal sealed class ComAddInInfo
{
    private string _progId;
    private string _author;
    private string _keywords;
    private int _version;
    private string _description;
    private string _classId;
    private bool _isCurrentUser;

    public string GetProgId() { return _progId; }
    public void SetProgId(string value) { _progId = value; }
    public string GetAuthor() { return _author; }
    public void SetAuthor(string value) { _author = value; }
    public string GetKeywords() { return _keywords; }
    public void SetKeywords(string value) { _keywords = value; }
    public int GetVersion() { return _version; }
    public void SetVersion(int value) { _version = value; }
    public string GetDescription() { return _description; }
    public void SetDescription(string value) { _description = value; }
    public string GetClassId() { return _classId; }
    public void SetClassId(string value) { _classId = value; }
    public bool GetIsCurrentUser() { return _isCurrentUser; }
    public void SetIsCurrentUser(bool value) { _isCurrentUser = value; }
}
