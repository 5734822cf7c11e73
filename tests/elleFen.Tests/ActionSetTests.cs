/*
 * Unit tests of ActionSet's reading of saved shortcut text: modifiers combine as flags, a bare
 * digit maps to its D key, and empty or unknown key names give Key.None.
 */
using System.Windows.Input;
using elleFen;
using Xunit;

public class ActionSetTests
{
    [Fact]
    public void ReadsModifiersAndKey()
    {
        ActionSet keys = new ActionSet("Ctrl+Alt+P");

        Assert.Equal(AccessModifierKeys.Control | AccessModifierKeys.Alt, keys.Modifiers);
        Assert.Equal(Key.P, keys.Key);
    }

    [Fact]
    public void ReadsADigitAsSetupDialogWritesIt()
    {
        Assert.Equal(Key.D5, new ActionSet("Shift+Win+5").Key);
    }

    [Fact]
    public void EmptyOrUnreadableTextGivesNoKey()
    {
        Assert.Equal(Key.None, new ActionSet("").Key);
        Assert.Equal(Key.None, new ActionSet("Ctrl+NoSuchKey").Key);
    }
}
