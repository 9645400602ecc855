/// <summary>
/// Holds one text search hit, pairing a resource ID with its matched text and comment.
/// </summary>
public class ResourceSearchResult
{
    public string ID { get; set; }
    public string Text { get; set; }
    public string Comment { get; set; }

    public ResourceSearchResult(string id, string text, string comment)
    {
        this.ID = id;
        this.Text = text;
        this.Comment = comment;
    }
}
