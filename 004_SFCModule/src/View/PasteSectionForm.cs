/*
 * A fixed-size modal dialog that asks whether the ladder sections of the copied steps are pasted
 * with them; the OK and Cancel buttons set its DialogResult, and Enter and Esc trigger them
 * through AcceptButton and CancelButton.
 */
using System.Windows.Forms;
using SFCModule.Utility;

namespace SFCModule.View
{
    /// <summary>
    /// 粘贴前询问是否同时粘贴所复制步的梯形图段
    /// </summary>
    public class PasteSectionForm : Form
    {
        public PasteSectionForm()
        {
            Label info = new Label();
            info.Text = Lang.Tr("是否同时粘贴所复制步的梯形图段？");
            info.SetBounds(12, 12, 300, 40);
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(130, 60, 80, 26);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(220, 60, 80, 26);
            Text = Lang.Tr("粘贴");
            ClientSize = new System.Drawing.Size(320, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // CenterParent places the dialog over its owner when it is shown modally with
            // ShowDialog.
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new System.Windows.Forms.Control[] { info, ok, cancel });
        }
    }
}
