/// <summary>
/// One COM add-in as <see cref="ComAddInScanner"/> reads it from the registry: the ProgID as title,
/// its author, keywords, version and description, the class id looked up for the description, and
/// whether it came from the current-user hive.
/// </summary>
internal sealed class ShapeInfo
{
    private string _title;
    private string _author;
    private string _keywords;
    private int _version;
    private string _notes;
    private string _category;
    private bool _isHidden;

    public string GetTitle() { return _title; }
    public void SetTitle(string value) { _title = value; }
    public string GetAuthor() { return _author; }
    public void SetAuthor(string value) { _author = value; }
    public string GetKeywords() { return _keywords; }
    public void SetKeywords(string value) { _keywords = value; }
    public int GetVersion() { return _version; }
    public void SetVersion(int value) { _version = value; }
    public string GetNotes() { return _notes; }
    public void SetNotes(string value) { _notes = value; }
    public string GetCategory() { return _category; }
    public void SetCategory(string value) { _category = value; }
    public bool GetIsHidden() { return _isHidden; }
    public void SetIsHidden(bool value) { _isHidden = value; }
}
