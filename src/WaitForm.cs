/*
 * Shows a borderless, topmost window centred on the screen with a single fixed text label. The
 * layout is built only in InitializeComponent, and the form keeps no state beyond the designer's
 * component container.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using calravia.BravaZa.parameters;
using calravia.BravaZa.internationalization;
using calravia.BravaZa.steps;
using calravia.BravaZa.utility;

namespace calravia.BravaZa
{
    [ComVisible(false)]
    public class WaitForm : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label label1;
        private System.ComponentModel.IContainer components = null;

		public WaitForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Builds exactly the same form as the parameterless constructor, and _parent is not
		/// stored.
		/// </summary>
		public WaitForm(Form _parent)
		{
			InitializeComponent();
		}

        protected override void Dispose(bool disposing)
        {
			// The components container is created only by designer-added components, so it can
			// still be null here.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(36, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(123, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Attesa chiusura USB . . .";
			// 
			// WaitForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(195, 61);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "WaitForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "WaitForm";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}

        #endregion
        
    }
}
