namespace elleFen
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// The pop-up shortcut read from its saved text, such as "Ctrl+Alt+P": the modifiers, then a
    /// key name. An empty or unreadable text gives no key.
    /// </summary>
    public class ActionSet
    {
        private AccessModifierKeys _modifiers;
        private Key _key = Key.None;

        public AccessModifierKeys Modifiers
        {
            get { return _modifiers; }
        }

        public Key Key
        {
            get { return _key; }
        }

        public ActionSet()
        {
        }

        public ActionSet(string keys)
        {
            string keyName = keys;
            keyName = TakeModifier(keyName, "Ctrl+", AccessModifierKeys.Control);
            keyName = TakeModifier(keyName, "Alt+", AccessModifierKeys.Alt);
            keyName = TakeModifier(keyName, "Shift+", AccessModifierKeys.Shift);
            keyName = TakeModifier(keyName, "Win+", AccessModifierKeys.Win);

            // SetupDialog writes a digit key without the "D" of its Key name.
            if (keyName.Length == 1 && char.IsDigit(keyName[0])) keyName = "D" + keyName;
            Key key;
            if (keyName != string.Empty && Enum.TryParse(keyName, true, out key)) _key = key;
        }

        private string TakeModifier(string keys, string name, AccessModifierKeys modifier)
        {
            if (keys.Contains(name))
            {
                _modifiers |= modifier;
                return keys.Replace(name, "");
            }
            return keys;
        }
    }
}
