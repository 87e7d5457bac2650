/*
 * Shows a modal dialog whose input rows are built at run time from caption strings, and returns
 * what was entered. The constructor picks one of three layouts, and each adds rows 26 pixels apart
 * while growing the form by as much. Every input is named textBox plus its row index, and the OK
 * handler reads them back by those names, so the results line up with the captions. GetInput is
 * the entry point.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DalteVik
{
    public class FormInput : Form
    {

        public enum InputMode  { Inventory, PriceInquiry, Order,  BeginSubtotal, Item, TotalSubtotal};

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        /// <summary>
        /// Rows added so far. It is also the index used in the next control's name and tab order,
        /// and the number of boxes the OK handler reads.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Y position of the next row's label, kept 3 pixels below textBoxHeight so the caption
        /// lines up with its box; both advance by 26 per row.
        /// </summary>
        private int labelHeight = 15; 
        private int textBoxHeight = 12;
        private System.ComponentModel.IContainer components = null;

        public InputMode Mode;
        /// <summary>
        /// Null until OK or Return is handled; after that it holds one string per row, in row
        /// order.
        /// </summary>
        public string[] resultArray;

        /// <summary>
        /// Builds one row captioned Input; the positions are not advanced because no further row
        /// follows.
        /// </summary>
        public FormInput()
        {
            InitializeComponent();

            Label label = new Label();
            label.Location = new System.Drawing.Point(12, labelHeight);
            label.Name = "label" + count.ToString();
            label.Size = new System.Drawing.Size(51, 13);
            label.TabIndex = 0;
            label.Text = "Input";
            label.TextAlign =System.Drawing.ContentAlignment.TopRight;

            TextBox textBox = new TextBox();
            textBox.Location = new System.Drawing.Point(69, textBoxHeight);
            textBox.Name = "textBox" + count.ToString();
            textBox.Size = new System.Drawing.Size(203, 20);
            textBox.TabIndex = count;

            this.Controls.Add(textBox);
            this.Controls.Add(label);

            count++;
            Height += 26;
            // Pinning the minimum and maximum to the current size stops the user resizing the
            // dialog.
            MinimumSize = this.Size;
            MaximumSize = this.Size;

        }


        /// <summary>
        /// Exactly two captions with the first starting with Minimum give the block-size layout,
        /// and exactly two with the first starting with Times give the repeat layout. Anything else
        /// gives one text row per caption, so three captions give three rows.
        /// </summary>
        public FormInput(string[] controls)
        {
            InitializeComponent();

            if (controls != null && controls.Length == 2 && controls[0].StartsWith("Minimum"))
                AddLargeBlockTestingDailog(controls);
            else if (controls != null && controls.Length == 2 && controls[0].StartsWith("Times"))
                AddRepeatDialogue(controls);
            else
            {
                this.Width = 336;
                foreach (string controlName in controls)
                {
                    Label label = new Label();
                    label.Location = new System.Drawing.Point(12, labelHeight);
                    label.Name = "label" + count.ToString();
                    label.Size = new System.Drawing.Size(85, 13);
                    label.TabIndex = 0;
                    label.Text = controlName;
                    label.TextAlign = System.Drawing.ContentAlignment.TopRight;

                    TextBox textBox = new TextBox();
                    textBox.Location = new System.Drawing.Point(105, textBoxHeight);
                    textBox.Name = "textBox" + count.ToString();
                    textBox.Size = new System.Drawing.Size(203, 20);
                    textBox.TabIndex = count;

                    this.Controls.Add(textBox);
                    this.Controls.Add(label);

                    count++;
                    // With three captions the third label sits at y 67 and its box at y 64, and
                    // the form ends up 78 pixels taller.
                    labelHeight += 26;
                    textBoxHeight += 26;
                    Height += 26;
                }
            }

            MinimumSize = this.Size;
            MaximumSize = this.Size;
        }

        /// <summary>
        /// Lays out rows like the generic case but with 137-pixel labels, so the boxes start at x
        /// 156 in a form 387 pixels wide.
        /// </summary>
        private void AddRepeatDialogue(string[] controls)
        {
            this.Width = 387;
            foreach (string controlName in controls)
            {
                Label label = new Label();
                label.Location = new System.Drawing.Point(12, labelHeight);
                label.Name = "label" + count.ToString();
                label.Size = new System.Drawing.Size(137	, 13);
                label.TabIndex = 0;
                label.Text = controlName;
                label.TextAlign = System.Drawing.ContentAlignment.TopRight;

                TextBox textBox = new TextBox();
                textBox.Location = new System.Drawing.Point(156, textBoxHeight);
                textBox.Name = "textBox" + count.ToString();
                textBox.Size = new System.Drawing.Size(203, 20);
                textBox.TabIndex = count;

                this.Controls.Add(textBox);
                this.Controls.Add(label);

                count++;
                labelHeight += 26;
                textBoxHeight += 26;
                Height += 26;
            }
        }

        /// <summary>
        /// Adds a text box for the first caption and a drop-down of Beginning or End for the
        /// second. The drop-down is named textBox1, so the OK handler collects its text as the
        /// second result.
        /// </summary>
        private void AddLargeBlockTestingDailog(string[] controls)
        {
            Label label = new Label();
            label.Location = new System.Drawing.Point(12, labelHeight);
            label.Name = "label" + count.ToString();
            label.Size = new System.Drawing.Size(192, 13);
            label.TabIndex = 0;
            label.Text = controls[0];
            label.TextAlign = System.Drawing.ContentAlignment.TopRight;

            TextBox textBox = new TextBox();
            textBox.Location = new System.Drawing.Point(210, textBoxHeight);
            textBox.Name = "textBox" + count.ToString();
            textBox.Size = new System.Drawing.Size(203, 20);
            textBox.TabIndex = count;

            this.Controls.Add(textBox);
            this.Controls.Add(label);

            count++;
            labelHeight += 26;
            textBoxHeight += 26;
            Height += 26;

            label = new Label();
            label.Location = new System.Drawing.Point(12, labelHeight);
            label.Name = "label" + count.ToString();
            label.Size = new System.Drawing.Size(192, 13);
            label.TabIndex = 0;
            label.Text = controls[1];
            label.TextAlign = System.Drawing.ContentAlignment.TopRight;

            ComboBox combo = new ComboBox();
            combo.Location = new System.Drawing.Point(210, textBoxHeight);
            combo.Name = "textBox" + count.ToString();
            combo.Size = new System.Drawing.Size(203, 20);
            combo.TabIndex = count;
            combo.Items.AddRange(new object[]
            {
                "Beginning",
                "End"
            });
            // DropDownList blocks typing, so the second result is Beginning, End, or empty if
            // nothing was picked.
            combo.DropDownStyle = ComboBoxStyle.DropDownList;

            this.Controls.Add(combo);
            this.Controls.Add(label);

            count++;
            labelHeight += 26;
            textBoxHeight += 26;
            Height += 26;
        }

        /// <summary>
        /// Blocks until the dialog closes. On OK it returns the collected values; on Cancel, Escape
        /// or closing the window it returns an empty array, not null.
        /// </summary>
        public static string[] GetInput(string[] controls)
        {
            using (FormInput f = new FormInput(controls))
            {
                if (f.ShowDialog() == DialogResult.OK)
                {
                    f.Close();
                    return f.resultArray;
                }
                else
                    return new string[0];
            }
        }


        /// <summary>
        /// KeyPreview sends keys here before the focused control sees them. Escape closes the
        /// dialog, which then reports Cancel; Return runs the OK handler.
        /// </summary>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                this.Close();
            else if (e.KeyCode == Keys.Return)
                button1_Click(sender, e);
            // Because the key is left unhandled, it still reaches the focused control.
            e.Handled = false;

        }

        /// <summary>
        /// Reads textBox0 through textBox{count-1} by name, so every input row must be named that
        /// way. Setting DialogResult closes the modal dialog.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            List<string> list = new List<string>();
            for (int index = 0; index < count; index++)
            {
                Control c = Controls["textBox" + index.ToString()];
                list.Add(c.Text);
            }
            resultArray = list.ToArray();
            this.DialogResult = DialogResult.OK;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The OK and Cancel buttons are anchored bottom-right, so they move down as rows raise the
        /// form's height and follow any change in width.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormInput));

            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.button1.Location = new System.Drawing.Point(257, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 8;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button2.Location = new System.Drawing.Point(338, 12);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 9;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // FormInput
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(425, 47);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormInput";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Input";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form_KeyDown);
            this.ResumeLayout(false);
        }

    }
}
