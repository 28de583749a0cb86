/*
 * Builds a fixed, centered About dialog with a two-line label naming the edition and an OK button
 * that ends a modal showing with DialogResult.OK; the public constructor shows the Professional
 * edition, and the Lite subclass passes its own edition name through the protected constructor.
 */
using System.Windows.Forms;

namespace RPCommonRibbon_ProjectAddin
{
    // About dialog of the Professional edition.
    public class RPRibbon : Form
    {
        public RPRibbon() : this("Professional")
        {
        }

        protected RPRibbon(string strEdition)
        {
            Text = "About";
            ClientSize = new System.Drawing.Size(320, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Label label = new Label();
            label.Text = "RiskyProject add-in for Microsoft Project\n" + strEdition + " edition";
            label.SetBounds(12, 12, 296, 50);
            Button buttonOK = new Button();
            buttonOK.Text = "OK";
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.SetBounds(232, 72, 76, 26);
            Controls.Add(label);
            Controls.Add(buttonOK);
            // Makes pressing Enter act as a click on OK.
            AcceptButton = buttonOK;
        }
    }

    // About dialog of the Lite edition.
    public class RPLiteRibbon : RPRibbon
    {
        public RPLiteRibbon() : base("Lite")
        {
        }
    }
}
