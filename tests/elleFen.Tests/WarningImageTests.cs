/*
 * WarningImage joins different warnings in the order they are added, skips a repeat, and removes
 * one on ClearWarning.
 */
using elleFen;
using Xunit;

public class WarningImageTests
{
    [Fact]
    public void WarningIsAddedOnceAndCleared()
    {
        WarningImage warnings = new WarningImage();
        int changes = 0;
        warnings.PropertyChanged += (sender, e) => changes++;

        warnings.AddWarning("No client. ");
        warnings.AddWarning("No client. ");
        warnings.AddWarning("No shortcut. ");
        Assert.Equal("No client. No shortcut. ", warnings.WarningText);

        warnings.ClearWarning("No client. ");
        Assert.Equal("No shortcut. ", warnings.WarningText);
        // Two different adds and one clear make three changes; the repeated add raises none.
        Assert.Equal(3, changes);
    }
}
