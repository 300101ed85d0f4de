using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
namespace GroupSetUI
{
	public partial class GroupSetUIControl : UserControl
	{
		//UserControl overrides dispose to clean up the component list.
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					if (components != null)
					{
						components.Dispose();
					}
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		//Required by the Windows Form Designer
		private System.ComponentModel.Container components = null;

		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		private void InitializeComponent()
		{
			this.gbGroupSet = new System.Windows.Forms.GroupBox();
			this.lblScenarioName = new System.Windows.Forms.Label();
			this.cbChevron = new System.Windows.Forms.CheckBox();
			this.flpSites = new System.Windows.Forms.FlowLayoutPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.gbGroupSet.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbGroupSet
			// 
			this.gbGroupSet.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.gbGroupSet.AutoSize = true;
			this.gbGroupSet.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.gbGroupSet.Controls.Add(this.lblScenarioName);
			this.gbGroupSet.Controls.Add(this.cbChevron);
			this.gbGroupSet.Controls.Add(this.flpSites);
			this.gbGroupSet.Controls.Add(this.panel1);
			this.gbGroupSet.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.gbGroupSet.Location = new System.Drawing.Point(0, 0);
			this.gbGroupSet.Margin = new System.Windows.Forms.Padding(0);
			this.gbGroupSet.MinimumSize = new System.Drawing.Size(200, 0);
			this.gbGroupSet.Name = "gbGroupSet";
			this.gbGroupSet.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
			this.gbGroupSet.Size = new System.Drawing.Size(506, 93);
			this.gbGroupSet.TabIndex = 0;
			this.gbGroupSet.TabStop = false;
			this.gbGroupSet.Text = "Group Name";
			this.gbGroupSet.MouseClick += new MouseEventHandler(this.gbGroupSet_MouseClick);
			this.gbGroupSet.DoubleClick += new EventHandler(this.gbGroupSet_DoubleClick);
			this.gbGroupSet.Enter += new EventHandler(this.gbGroupSet_Enter);
			this.gbGroupSet.Leave += new EventHandler(this.gbGroupSet_Leave);
			// 
			// lblScenarioName
			// 
			this.lblScenarioName.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.lblScenarioName.AutoEllipsis = true;
			this.lblScenarioName.Location = new System.Drawing.Point(17, 41);
			this.lblScenarioName.Name = "lblScenarioName";
			this.lblScenarioName.Size = new System.Drawing.Size(411, 13);
			this.lblScenarioName.TabIndex = 4;
			this.lblScenarioName.Text = "Scenario Name";
			this.lblScenarioName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblScenarioName.DoubleClick += new EventHandler(this.lblScenarioName_DoubleClick);
			// 
			// cbChevron
			// 
			this.cbChevron.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top);
			this.cbChevron.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbChevron.BackColor = System.Drawing.SystemColors.Control;
			this.cbChevron.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.cbChevron.FlatAppearance.BorderColor = System.Drawing.SystemColors.Control;
			this.cbChevron.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
			this.cbChevron.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
			this.cbChevron.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
			this.cbChevron.Location = new System.Drawing.Point(434, 20);
			this.cbChevron.Name = "cbChevron";
			this.cbChevron.Size = new System.Drawing.Size(55, 55);
			this.cbChevron.TabIndex = 7;
			this.cbChevron.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.cbChevron.UseVisualStyleBackColor = true;
			this.cbChevron.CheckedChanged += new EventHandler(this.cbChevron_CheckedChanged);
			// 
			// flpSites
			// 
			this.flpSites.AutoSize = true;
			this.flpSites.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.flpSites.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.flpSites.Location = new System.Drawing.Point(3, 78);
			this.flpSites.Margin = new System.Windows.Forms.Padding(0);
			this.flpSites.MinimumSize = new System.Drawing.Size(500, 2);
			this.flpSites.Name = "flpSites";
			this.flpSites.Size = new System.Drawing.Size(500, 2);
			this.flpSites.TabIndex = 6;
			this.flpSites.WrapContents = false;
			// 
			// panel1
			// 
			this.panel1.AutoSize = true;
			this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.panel1.Location = new System.Drawing.Point(3, 50);
			this.panel1.Margin = new System.Windows.Forms.Padding(0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(0, 0);
			this.panel1.TabIndex = 8;
			// 
			// GroupSetUIControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.gbGroupSet);
			this.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
			this.MinimumSize = new System.Drawing.Size(562, 62);
			this.Name = "GroupSetUIControl";
			this.Size = new System.Drawing.Size(562, 93);
			this.gbGroupSet.ResumeLayout(false);
			this.gbGroupSet.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
