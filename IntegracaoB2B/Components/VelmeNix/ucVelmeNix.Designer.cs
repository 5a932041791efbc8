namespace IntegracaoB2B.Components.VelmeNix
{
    partial class ucVelmeNix
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            GbxEspecificos = new GroupBox();
            labelPrecoEspecifico = new Label();
            LblPrecoEspecifico = new Label();
            GbxConfiguracoes = new GroupBox();
            label2 = new Label();
            labelIdEmpresa = new Label();
            LblIdEmpresa = new Label();
            labelUrlApi = new Label();
            panel1 = new Panel();
            label1 = new Label();
            BWVelmeNix = new System.ComponentModel.BackgroundWorker();
            GbxEspecificos.SuspendLayout();
            GbxConfiguracoes.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // GbxEspecificos
            // 
            GbxEspecificos.Controls.Add(labelPrecoEspecifico);
            GbxEspecificos.Controls.Add(LblPrecoEspecifico);
            GbxEspecificos.Dock = DockStyle.Bottom;
            GbxEspecificos.Location = new Point(0, 77);
            GbxEspecificos.Name = "GbxEspecificos";
            GbxEspecificos.Size = new Size(935, 57);
            GbxEspecificos.TabIndex = 1;
            GbxEspecificos.TabStop = false;
            GbxEspecificos.Text = "Atualizações Específicas";
            // 
            // labelPrecoEspecifico
            // 
            labelPrecoEspecifico.AutoSize = true;
            labelPrecoEspecifico.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelPrecoEspecifico.Location = new Point(138, 19);
            labelPrecoEspecifico.Name = "labelPrecoEspecifico";
            labelPrecoEspecifico.Size = new Size(94, 15);
            labelPrecoEspecifico.TabIndex = 22;
            labelPrecoEspecifico.Text = "PrecoEspecifico";
            // 
            // LblPrecoEspecifico
            // 
            LblPrecoEspecifico.AutoSize = true;
            LblPrecoEspecifico.Location = new Point(31, 19);
            LblPrecoEspecifico.Name = "LblPrecoEspecifico";
            LblPrecoEspecifico.Size = new Size(101, 15);
            LblPrecoEspecifico.TabIndex = 21;
            LblPrecoEspecifico.Text = "Tipo Preço Enviar:";
            // 
            // GbxConfiguracoes
            // 
            GbxConfiguracoes.Controls.Add(label2);
            GbxConfiguracoes.Controls.Add(labelIdEmpresa);
            GbxConfiguracoes.Controls.Add(LblIdEmpresa);
            GbxConfiguracoes.Controls.Add(labelUrlApi);
            GbxConfiguracoes.Dock = DockStyle.Bottom;
            GbxConfiguracoes.Location = new Point(0, 134);
            GbxConfiguracoes.Name = "GbxConfiguracoes";
            GbxConfiguracoes.Size = new Size(935, 70);
            GbxConfiguracoes.TabIndex = 2;
            GbxConfiguracoes.TabStop = false;
            GbxConfiguracoes.Text = "Configuração Atual";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(233, 19);
            label2.Name = "label2";
            label2.Size = new Size(83, 15);
            label2.TabIndex = 19;
            label2.Text = "Endereço URL:";
            // 
            // labelIdEmpresa
            // 
            labelIdEmpresa.AutoSize = true;
            labelIdEmpresa.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelIdEmpresa.Location = new Point(106, 19);
            labelIdEmpresa.Name = "labelIdEmpresa";
            labelIdEmpresa.Size = new Size(65, 15);
            labelIdEmpresa.TabIndex = 18;
            labelIdEmpresa.Text = "IdEmpresa";
            // 
            // LblIdEmpresa
            // 
            LblIdEmpresa.AutoSize = true;
            LblIdEmpresa.Location = new Point(31, 19);
            LblIdEmpresa.Name = "LblIdEmpresa";
            LblIdEmpresa.Size = new Size(71, 15);
            LblIdEmpresa.TabIndex = 17;
            LblIdEmpresa.Text = "Id Empresa :";
            // 
            // labelUrlApi
            // 
            labelUrlApi.AutoSize = true;
            labelUrlApi.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelUrlApi.Location = new Point(322, 19);
            labelUrlApi.Name = "labelUrlApi";
            labelUrlApi.Size = new Size(45, 15);
            labelUrlApi.TabIndex = 16;
            labelUrlApi.Text = "Url Api";
            // 
            // panel1
            // 
            panel1.Controls.Add(label1);
            panel1.Dock = DockStyle.Top;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(935, 71);
            panel1.TabIndex = 0;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            label1.Location = new Point(339, 18);
            label1.Name = "label1";
            label1.Size = new Size(215, 21);
            label1.TabIndex = 18;
            label1.Text = "Configurações PRITAVIK Digital";
            // 
            // BWVelmeNix
            // 
            BWVelmeNix.WorkerSupportsCancellation = true;
            BWVelmeNix.DoWork += BWVelmeNix_DoWork;
            BWVelmeNix.RunWorkerCompleted += BWVelmeNix_RunWorkerCompleted;
            // 
            // ucVelmeNix
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panel1);
            Controls.Add(GbxEspecificos);
            Controls.Add(GbxConfiguracoes);
            Name = "ucVelmeNix";
            Size = new Size(935, 204);
            GbxEspecificos.ResumeLayout(false);
            GbxEspecificos.PerformLayout();
            GbxConfiguracoes.ResumeLayout(false);
            GbxConfiguracoes.PerformLayout();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
        private GroupBox GbxEspecificos;
        private Label labelPrecoEspecifico;
        private Label LblPrecoEspecifico;
        private GroupBox GbxConfiguracoes;
        private Label labelIdEmpresa;
        private Label LblIdEmpresa;
        private Label labelUrlApi;
        private Panel panel1;
        private Label label1;
        private System.ComponentModel.BackgroundWorker BWVelmeNix;
        private Label label2;
    }
}
