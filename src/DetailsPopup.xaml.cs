/*
 * Holds a warning string built from pieces that can be added and removed, and tells bindings
 * through PropertyChanged whenever it changes. Each piece appears at most once, because AddWarning
 * skips text already present and ClearWarning removes it wherever it occurs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using winDrawing = System.Drawing;
using winInput = System.Windows.Input;
using System.Runtime.CompilerServices;

namespace elleFen
{
    public class WarningImage : INotifyPropertyChanged
    {
        private string warningText;


        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Copying the handler to a local stops a subscriber removed on another thread from
            // causing a call through null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }


        public string WarningText
        {
            get { return this.warningText; }
        }
        
        /// <summary>
        /// Appends value only when it is not already contained, so adding "A" twice leaves "A".
        /// Text found inside a longer existing piece also counts as present, and a null starting
        /// text appends as empty.
        /// </summary>
        public void AddWarning(string value)
        {
            System.Text.StringBuilder newText = new System.Text.StringBuilder();
            newText.Append(this.warningText);

            if (!newText.ToString().Contains(value))
            {
                newText.Append(value);
                this.warningText = newText.ToString();
                this.OnPropertyChanged("WarningText");
            }
        }

        /// <summary>
        /// Replace removes every occurrence, so clearing "A" from "AxA" leaves "x"; no event fires
        /// when value is absent.
        /// </summary>
        public void ClearWarning(string value)
        {
            System.Text.StringBuilder newText = new System.Text.StringBuilder();
            newText.Append(this.warningText);

            if (newText.ToString().Contains(value))
            {
                newText.Replace(value, "");
                this.warningText = newText.ToString();
                this.OnPropertyChanged("WarningText");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
    }
}
