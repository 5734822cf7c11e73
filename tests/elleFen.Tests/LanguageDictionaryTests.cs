/*
 * Checks the language dictionaries against each other and against the source. Every
 * Dictionary.*.xaml under src/Resources/Languages must hold exactly the x:Key set of the en-AU
 * file. Every key that the C# code passes to FindResource, or that the XAML names in a
 * DynamicResource, must exist in en-AU. The source folder is found by walking up from the test's
 * output folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

public class LanguageDictionaryTests
{
    private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

    private static string SourceFolder()
    {
        DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!Directory.Exists(Path.Combine(folder.FullName, "src", "Resources", "Languages"))) folder = folder.Parent;
        return Path.Combine(folder.FullName, "src");
    }

    private static string[] Keys(string file)
    {
        // The keys are sorted so that element order does not matter; a key that appears twice must
        // also appear twice in English.
        return XDocument.Load(file).Root.Elements().Select(e => (string)e.Attribute(Xaml + "Key")).OrderBy(k => k).ToArray();
    }

    [Fact]
    public void EveryDictionaryHasTheKeysOfEnglish()
    {
        string folder = Path.Combine(SourceFolder(), "Resources", "Languages");
        string[] english = Keys(Path.Combine(folder, "Dictionary.en-AU.xaml"));
        string[] files = Directory.GetFiles(folder, "Dictionary.*.xaml");

        // Pins the number of dictionaries, English included, so adding or removing a language
        // means changing this count.
        Assert.Equal(13, files.Length);
        foreach (string file in files)
        {
            Assert.Equal(english, Keys(file));
        }
    }

    [Fact]
    public void EnglishHasEveryKeyTheCodeLooksUp()
    {
        string src = SourceFolder();
        string code = string.Concat(Directory.GetFiles(src, "*.cs").Select(File.ReadAllText));
        string views = string.Concat(Directory.GetFiles(src, "*.xaml").Select(File.ReadAllText));
        string[] english = Keys(Path.Combine(src, "Resources", "Languages", "Dictionary.en-AU.xaml"));
        // Keys that the code sets in the application's resources itself.
        string[] setInCode = Regex.Matches(code, @"Resources\[""([^""]+)""\]\s*=").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        // Keys the code assigns itself, such as MenuBackgroundBrush set in MainWindow, are dropped
        // because they are not translations; the DynamicResource pattern takes the name up to a
        // space or a closing brace.
        var used = Regex.Matches(code, @"FindResource\(""([^""]+)""\)").Cast<Match>()
            .Concat(Regex.Matches(views, @"DynamicResource ([^}\s]+)").Cast<Match>())
            .Select(m => m.Groups[1].Value).Except(setInCode).Distinct().ToArray();

        // Shows that the patterns still find keys at all, so an empty list cannot pass the next
        // check by default.
        Assert.Contains("setup-Status-DND", used);
        Assert.Empty(used.Except(english));
    }
}
