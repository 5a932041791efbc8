namespace IntegracaoB2B.Components.LanriZo
{
    partial class ucLanriZo
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.GroupBox GbxEspecificos;
        private System.Windows.Forms.Label labelPrecoEspecifico;
        private System.Windows.Forms.Label LblPrecoEspecifico;
        private System.Windows.Forms.GroupBox GbxConfiguracoes;
        private System.Windows.Forms.Label labelIdEmpresa;
        private System.Windows.Forms.Label LblIdEmpresa;
        private System.Windows.Forms.Label labelUrlApi;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.ComponentModel.BackgroundWorker BWLanriZo;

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
            this.GbxEspecificos = new System.Windows.Forms.GroupBox();
            this.labelPrecoEspecifico = new System.Windows.Forms.Label();
            this.LblPrecoEspecifico = new System.Windows.Forms.Label();
            this.GbxConfiguracoes = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.labelIdEmpresa = new System.Windows.Forms.Label();
            this.LblIdEmpresa = new System.Windows.Forms.Label();
            this.labelUrlApi = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.BWLanriZo = new System.ComponentModel.BackgroundWorker();
            this.GbxEspecificos.SuspendLayout();
            this.GbxConfiguracoes.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // GbxEspecificos
            // 
            this.GbxEspecificos.Controls.Add(this.labelPrecoEspecifico);
            this.GbxEspecificos.Controls.Add(this.LblPrecoEspecifico);
            this.GbxEspecificos.Dock = System.Windows.Forms.DockStyle.Top;
            this.GbxEspecificos.Location = new System.Drawing.Point(0, 77);
            this.GbxEspecificos.Name = "GbxEspecificos";
            this.GbxEspecificos.Size = new System.Drawing.Size(935, 57);
            this.GbxEspecificos.TabIndex = 1;
            this.GbxEspecificos.TabStop = false;
            this.GbxEspecificos.Text = "Atualizações Específicas";
            // 
            // labelPrecoEspecifico
            // 
            this.labelPrecoEspecifico.AutoSize = true;
            this.labelPrecoEspecifico.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelPrecoEspecifico.Location = new System.Drawing.Point(138, 19);
            this.labelPrecoEspecifico.Name = "labelPrecoEspecifico";
            this.labelPrecoEspecifico.Size = new System.Drawing.Size(94, 15);
            this.labelPrecoEspecifico.TabIndex = 22;
            this.labelPrecoEspecifico.Text = "PrecoEspecifico";
            // 
            // LblPrecoEspecifico
            // 
            this.LblPrecoEspecifico.AutoSize = true;
            this.LblPrecoEspecifico.Location = new System.Drawing.Point(31, 19);
            this.LblPrecoEspecifico.Name = "LblPrecoEspecifico";
            this.LblPrecoEspecifico.Size = new System.Drawing.Size(101, 15);
            this.LblPrecoEspecifico.TabIndex = 21;
            this.LblPrecoEspecifico.Text = "Tipo Preço Enviar:";
            // 
            // GbxConfiguracoes
            // 
            this.GbxConfiguracoes.Controls.Add(this.label2);
            this.GbxConfiguracoes.Controls.Add(this.labelIdEmpresa);
            this.GbxConfiguracoes.Controls.Add(this.LblIdEmpresa);
            this.GbxConfiguracoes.Controls.Add(this.labelUrlApi);
            this.GbxConfiguracoes.Dock = System.Windows.Forms.DockStyle.Top;
            this.GbxConfiguracoes.Location = new System.Drawing.Point(0, 134);
            this.GbxConfiguracoes.Name = "GbxConfiguracoes";
            this.GbxConfiguracoes.Size = new System.Drawing.Size(935, 70);
            this.GbxConfiguracoes.TabIndex = 2;
            this.GbxConfiguracoes.TabStop = false;
            this.GbxConfiguracoes.Text = "Configuração Atual";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(233, 19);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(83, 15);
            this.label2.TabIndex = 19;
            this.label2.Text = "Endereço URL:";
            // 
            // labelIdEmpresa
            // 
            this.labelIdEmpresa.AutoSize = true;
            this.labelIdEmpresa.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelIdEmpresa.Location = new System.Drawing.Point(106, 19);
            this.labelIdEmpresa.Name = "labelIdEmpresa";
            this.labelIdEmpresa.Size = new System.Drawing.Size(65, 15);
            this.labelIdEmpresa.TabIndex = 18;
            this.labelIdEmpresa.Text = "IdEmpresa";
            // 
            // LblIdEmpresa
            // 
            this.LblIdEmpresa.AutoSize = true;
            this.LblIdEmpresa.Location = new System.Drawing.Point(31, 19);
            this.LblIdEmpresa.Name = "LblIdEmpresa";
            this.LblIdEmpresa.Size = new System.Drawing.Size(71, 15);
            this.LblIdEmpresa.TabIndex = 17;
            this.LblIdEmpresa.Text = "Id Empresa :";
            // 
            // labelUrlApi
            // 
            this.labelUrlApi.AutoSize = true;
            this.labelUrlApi.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelUrlApi.Location = new System.Drawing.Point(322, 19);
            this.labelUrlApi.Name = "labelUrlApi";
            this.labelUrlApi.Size = new System.Drawing.Size(45, 15);
            this.labelUrlApi.TabIndex = 16;
            this.labelUrlApi.Text = "Url Api";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(935, 71);
            this.panel1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.label1.Location = new System.Drawing.Point(239, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(215, 21);
            this.label1.TabIndex = 18;
            this.label1.Text = "Configurações Shopping de Preço";
            // 
            // BWLanriZo
            // 
            this.BWLanriZo.WorkerSupportsCancellation = true;
            this.BWLanriZo.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BWLanriZo_DoWork);
            this.BWLanriZo.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BWLanriZo_RunWorkerCompleted);
            // 
            // ucLanriZo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.GbxEspecificos);
            this.Controls.Add(this.GbxConfiguracoes);
            this.Name = "ucLanriZo";
            this.Size = new System.Drawing.Size(935, 204);
            this.GbxEspecificos.ResumeLayout(false);
            this.GbxEspecificos.PerformLayout();
            this.GbxConfiguracoes.ResumeLayout(false);
            this.GbxConfiguracoes.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
