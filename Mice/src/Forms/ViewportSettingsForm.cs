using DevExpress.XtraEditors;
using Mice.Visualization;
using System;
using System.Collections.Generic;

namespace Mice.Forms
{
    /// <summary>
    /// Display settings of one viewport: overlays, voxel readouts, background, label colour and
    /// render quality. They can be applied to this viewport or to every viewport.
    /// </summary>
    internal partial class ViewportSettingsForm : XtraForm
    {
        private readonly MiceRenderer renderer;
        private readonly List<MiceRenderer> renderers;

        public ViewportSettingsForm(MiceRenderer renderer, List<MiceRenderer> renderers)
        {
            InitializeComponent();

            this.renderer = renderer;
            this.renderers = renderers;

            orientationCheck.Checked = renderer.ShowPatientOrientation;
            informationCheck.Checked = renderer.ShowPatientInformation;
            itemNamesCheck.Checked = renderer.ShowItemNames;
            voxelValueCheck.Checked = renderer.ShowVoxelValue;
            voxelIndexCheck.Checked = renderer.ShowVoxelIndex;
            voxelPositionCheck.Checked = renderer.ShowVoxelPosition;
            gradientCheck.Checked = renderer.GradientBackground;
            shadowsCheck.Checked = renderer.UseShadows;
            dofCheck.Checked = renderer.DOF;
            backColorOneEdit.Color = renderer.BackColorOne;
            backColorTwoEdit.Color = renderer.BackColorTwo;
            labelColorEdit.Color = renderer.LabelColor;
            aaFramesEdit.Value = renderer.AAFrames;
        }

        private void Apply(MiceRenderer r)
        {
            r.ShowPatientOrientation = orientationCheck.Checked;
            r.ShowPatientInformation = informationCheck.Checked;
            r.ShowItemNames = itemNamesCheck.Checked;
            r.ShowVoxelValue = voxelValueCheck.Checked;
            r.ShowVoxelIndex = voxelIndexCheck.Checked;
            r.ShowVoxelPosition = voxelPositionCheck.Checked;
            r.GradientBackground = gradientCheck.Checked;
            r.UseShadows = shadowsCheck.Checked;
            // Switching depth of field on also sets the focal disk from the camera distance.
            if (r.DOF != dofCheck.Checked)
                r.DOF = dofCheck.Checked;
            r.BackColorOne = backColorOneEdit.Color;
            r.BackColorTwo = backColorTwoEdit.Color;
            r.LabelColor = labelColorEdit.Color;
            r.AAFrames = (int)aaFramesEdit.Value;
            r.Render();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            Apply(renderer);
            Close();
        }

        private void applyAllButton_Click(object sender, EventArgs e)
        {
            foreach (MiceRenderer r in renderers)
            {
                Apply(r);
            }
            Close();
        }
    }
}
