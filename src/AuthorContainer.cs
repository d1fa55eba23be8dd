/*
 * Holds authors and their quotes as an XML document rooted at AuthorCollection, written and read
 * with XmlSerializer. Loading from a file or from a string uses reader settings that prohibit DTDs
 * and disable external resolution. GetRandomQuoteByLife scans each author's quotes for a life
 * number and returns one matching quote, formatted with the author's name.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

[XmlRoot("AuthorCollection")]
public class AuthorContainer
{
    [XmlArray("Authors")]
    [XmlArrayItem("Author")]
    public List<Author> Authors = new List<Author>();
    /// <summary>
    /// Private, so XmlSerializer leaves it out of the saved XML.
    /// </summary>
    System.Random random = new System.Random();

    static readonly XmlReaderSettings safeReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

    public void Save(string path)
    {
        var serializer = new XmlSerializer(typeof(AuthorContainer));
        // FileMode.Create truncates an existing file, so each save replaces it whole.
        using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Create))
        {
            serializer.Serialize(stream, this);
        }
    }

    public static AuthorContainer Load(string path)
    {
        var serializer = new XmlSerializer(typeof(AuthorContainer));
        using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Open))
        using (var reader = XmlReader.Create(stream, safeReaderSettings))
        {
            return serializer.Deserialize(reader) as AuthorContainer;
        }
    }

    public static AuthorContainer LoadFromText(string text)
    {
        var serializer = new XmlSerializer(typeof(AuthorContainer));
        return serializer.Deserialize(XmlReader.Create(new System.IO.StringReader(text), safeReaderSettings)) as AuthorContainer;
    }

    public string GetRandomQuoteByLife(int lifeNum)
    {
        //get quotes for this life
        List<string> quotes = new List<string>();
        foreach(Author author in Authors)
        {
            foreach(Quote quote in author.Quotes)
            {
                // A quote that lists the same life twice is added twice, which doubles its chance
                // of being picked.
                for (int i=0; i< quote.LivesIntArray.Length; i++)
                {
                    if (quote.LivesIntArray[i] == lifeNum)
                    {
                        quotes.Add(quote.Text + System.Environment.NewLine + System.Environment.NewLine + "-" + author.Name); 
                    }
                }
            }
        }

        // If no quote matches lifeNum, Count is 0 and Next(0) returns 0, so indexing the empty
        // list throws ArgumentOutOfRangeException.
        return quotes[random.Next(quotes.Count)];
    }
}
