/*
 * Maps a quote element with lives and text attributes, and lazily parses the comma-separated lives
 * string into a cached int array.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class Quote
{
    [XmlAttribute("lives")]
    public string Lives;

    [XmlAttribute("text")]
    public string Text;

    private int[] _livesIntArray;

    public int[] LivesIntArray
    {
        get
        {
            // Parsed only on first access; later changes to Lives are not picked up.
            if (_livesIntArray == null)
            {
                string[] livesStringArray = Lives.Split(",".ToCharArray());
                List<int> livesIntList = new List<int>();

                for (int i = 0; i < livesStringArray.Length; i++)
                {
                    int number = 0;
                    // Entries that fail to parse are dropped: "1,,3" gives {1, 3}.
                    if (int.TryParse(livesStringArray[i], out number))
                    {
                        livesIntList.Add(number);
                    }
                }
                _livesIntArray = livesIntList.ToArray();
            }

            return _livesIntArray;
        }
    }
}
