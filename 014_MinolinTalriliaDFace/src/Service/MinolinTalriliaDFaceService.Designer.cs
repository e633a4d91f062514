namespace Minolin.Talrilia.DFace.Service
{
    partial class MinolinTalriliaDFaceService
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "MinolinDFaceDeviceService";
        }
    }
}
