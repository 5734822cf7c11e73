/*
 * Checks that a Site survives a round trip through its comma-separated text: ConvertToString
 * output passed back to the constructor gives the same fields, and the password is not kept as
 * plain text. The fields are read in this order: name, address, username, password, manual-DNS
 * flag, internal URL and external URL.
 */
using elleFen;
using Xunit;

public class SiteTests
{
    [Fact]
    public void SavedSiteReadsBackWithItsPasswordEncrypted()
    {
        string saved = new Site("Work,me@work.example,WORK\\me,secret,True,https://int.example,https://ext.example").ConvertToString();

        Assert.DoesNotContain("secret", saved);
        Site site = new Site(saved);
        Assert.Equal("Work", site.Name);
        Assert.Equal("me@work.example", site.Address);
        Assert.Equal("WORK\\me", site.Username);
        Assert.Equal("secret", site.Password);
        Assert.True(site.ManualDNS);
        Assert.Equal("https://int.example", site.IntUrl);
        Assert.Equal("https://ext.example", site.ExtUrl);
    }

    [Fact]
    public void CommasInTheFieldsSurviveASaveAndReload()
    {
        // ConvertToString must keep these commas, including the trailing one, apart from the field
        // separators, or the reload splits them into extra fields.
        Site site = new Site("") { Name = "Work, London", Address = "me@work.example", Username = "WORK\\me,", Password = "se,cret" };

        Site saved = new Site(site.ConvertToString());

        Assert.Equal("Work, London", saved.Name);
        Assert.Equal("me@work.example", saved.Address);
        Assert.Equal("WORK\\me,", saved.Username);
        Assert.Equal("se,cret", saved.Password);
        Assert.False(saved.ManualDNS);
    }

    [Fact]
    public void BlankSiteKeepsAnEmptyPasswordField()
    {
        // A blank site still writes all seven fields, and the password field stays empty.
        Assert.Equal(",,,,False,,", new Site("").ConvertToString());
    }

    [Fact]
    public void TextThatIsNotCipherTextIsKeptAsThePassword()
    {
        // Only four fields are given here, and password text that is not cipher text is used as it
        // is.
        Assert.Equal("plain", new Site("Work,me@work.example,me,plain").Password);
    }
}
