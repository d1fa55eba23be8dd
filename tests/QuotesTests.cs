/*
 * Loads an XML author collection from text or from a temp file, picks the quote whose lives list
 * holds a given number, and checks that saving and reloading keeps authors, order and the raw
 * lives text.
 */
using System;
using System.IO;
using Xunit;

/// <summary>J07 quotes by author, picked for the lives left.</summary>
public class QuotesTests
{
    /// <summary>
    /// The "1, x,3" entry mixes a space and a non-number into the lives list.
    /// </summary>
    const string Collection = @"<?xml version=""1.0"" encoding=""utf-8""?>
<AuthorCollection>
  <Authors>
    <Author name=""Seneca"">
      <Quotes>
        <Quote lives=""9,8"" text=""Luck is what happens when preparation meets opportunity."" />
        <Quote lives=""1, x,3"" text=""Difficulties strengthen the mind."" />
      </Quotes>
    </Author>
    <Author name=""Aesop"">
      <Quotes>
        <Quote lives=""7"" text=""Slow and steady wins the race."" />
      </Quotes>
    </Author>
  </Authors>
</AuthorCollection>";

    /// <summary>
    /// The expected quote form: the text, two newlines, then "-" and the author.
    /// </summary>
    static string Said(string text, string author) { return text + Environment.NewLine + Environment.NewLine + "-" + author; }

    [Fact]
    public void Quotes_load_from_a_file_give_the_one_for_the_lives_left_and_save_back()
    {
        // The temp file is deleted in finally even when an assertion fails.
        string path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, Collection);
            AuthorContainer quotes = AuthorContainer.Load(path);
            Assert.Equal(Said("Luck is what happens when preparation meets opportunity.", "Seneca"), quotes.GetRandomQuoteByLife(9));

            quotes.Save(path);
            AuthorContainer again = AuthorContainer.Load(path);
            Assert.Equal(new[] { "Seneca", "Aesop" }, again.Authors.ConvertAll(a => a.Name));
            // The lives text is saved as written, space and "x" included.
            Assert.Equal("1, x,3", again.Authors[0].Quotes[1].Lives);
            Assert.Equal(Said("Slow and steady wins the race.", "Aesop"), again.GetRandomQuoteByLife(7));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void A_quote_listing_lives_1_x_3_is_picked_for_1_and_3_and_a_life_no_quote_lists_throws()
    {
        AuthorContainer quotes = AuthorContainer.LoadFromText(Collection);

        // Parsing drops the "x" and trims the space, leaving [1, 3].
        Assert.Equal(new[] { 1, 3 }, quotes.Authors[0].Quotes[1].LivesIntArray);
        Assert.Equal(Said("Difficulties strengthen the mind.", "Seneca"), quotes.GetRandomQuoteByLife(1));
        Assert.Equal(Said("Difficulties strengthen the mind.", "Seneca"), quotes.GetRandomQuoteByLife(3));
        // No quote lists 2, so the lookup throws instead of returning a default.
        Assert.Throws<ArgumentOutOfRangeException>(() => quotes.GetRandomQuoteByLife(2));
    }
}
