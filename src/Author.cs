/*
 * XML-mapped author: a name attribute and a wrapped list of quote elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
public class Author
{
    [XmlAttribute("name")]
    public string Name;

    [XmlArray("Quotes")]
    [XmlArrayItem("Quote")]
    public List<Quote> Quotes = new List<Quote>();
}
