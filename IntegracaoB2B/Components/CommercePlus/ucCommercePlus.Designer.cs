namespace IntegracaoB2B.Components.CommercePlus
{
    partial class ucCommercePlus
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.PanCommercePlus = new System.Windows.Forms.Panel();
            this.LblTituloCommercePlus = new System.Windows.Forms.Label();
            this.GbxEspecificos = new System.Windows.Forms.GroupBox();
            this.LblPrecoEspecifico = new System.Windows.Forms.Label();
            this.LblPrecoAEnviar = new System.Windows.Forms.Label();
            this.GbxConfiguracoes = new System.Windows.Forms.GroupBox();
            this.LblTitUrlApi = new System.Windows.Forms.Label();
            this.LblIdEmpresa = new System.Windows.Forms.Label();
            this.LblEmpresa = new System.Windows.Forms.Label();
            this.LblUrlApi = new System.Windows.Forms.Label();
            this.BWCommercePlus = new System.ComponentModel.BackgroundWorker();
            this.PanCommercePlus.SuspendLayout();
            this.GbxEspecificos.SuspendLayout();
            this.GbxConfiguracoes.SuspendLayout();
            this.SuspendLayout();
            // 
            // PanCommercePlus
            // 
            this.PanCommercePlus.Controls.Add(this.LblTituloCommercePlus);
            this.PanCommercePlus.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanCommercePlus.Location = new System.Drawing.Point(0, 0);
            this.PanCommercePlus.Name = "PanCommercePlus";
            this.PanCommercePlus.Size = new System.Drawing.Size(935, 71);
            this.PanCommercePlus.TabIndex = 1;
            // 
            // LblTituloCommercePlus
            // 
            this.LblTituloCommercePlus.AutoSize = true;
            this.LblTituloCommercePlus.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.LblTituloCommercePlus.Location = new System.Drawing.Point(348, 18);
            this.LblTituloCommercePlus.Name = "LblTituloCommercePlus";
            this.LblTituloCommercePlus.Size = new System.Drawing.Size(238, 21);
            this.LblTituloCommercePlus.TabIndex = 18;
            this.LblTituloCommercePlus.Text = "Configurações CommercePlus";
            // 
            // GbxEspecificos
            // 
            this.GbxEspecificos.Controls.Add(this.LblPrecoEspecifico);
            this.GbxEspecificos.Controls.Add(this.LblPrecoAEnviar);
            this.GbxEspecificos.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.GbxEspecificos.Location = new System.Drawing.Point(0, 77);
            this.GbxEspecificos.Name = "GbxEspecificos";
            this.GbxEspecificos.Size = new System.Drawing.Size(935, 57);
            this.GbxEspecificos.TabIndex = 3;
            this.GbxEspecificos.TabStop = false;
            this.GbxEspecificos.Text = "Atualizações Específicas";
            // 
            // LblPrecoEspecifico
            // 
            this.LblPrecoEspecifico.AutoSize = true;
            this.LblPrecoEspecifico.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.LblPrecoEspecifico.Location = new System.Drawing.Point(138, 19);
            this.LblPrecoEspecifico.Name = "LblPrecoEspecifico";
            this.LblPrecoEspecifico.Size = new System.Drawing.Size(94, 15);
            this.LblPrecoEspecifico.TabIndex = 22;
            this.LblPrecoEspecifico.Text = "PrecoEspecifico";
            // 
            // LblPrecoAEnviar
            // 
            this.LblPrecoAEnviar.AutoSize = true;
            this.LblPrecoAEnviar.Location = new System.Drawing.Point(31, 19);
            this.LblPrecoAEnviar.Name = "LblPrecoAEnviar";
            this.LblPrecoAEnviar.Size = new System.Drawing.Size(101, 15);
            this.LblPrecoAEnviar.TabIndex = 21;
            this.LblPrecoAEnviar.Text = "Tipo Preço Enviar:";
            // 
            // GbxConfiguracoes
            // 
            this.GbxConfiguracoes.Controls.Add(this.LblTitUrlApi);
            this.GbxConfiguracoes.Controls.Add(this.LblIdEmpresa);
            this.GbxConfiguracoes.Controls.Add(this.LblEmpresa);
            this.GbxConfiguracoes.Controls.Add(this.LblUrlApi);
            this.GbxConfiguracoes.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.GbxConfiguracoes.Location = new System.Drawing.Point(0, 134);
            this.GbxConfiguracoes.Name = "GbxConfiguracoes";
            this.GbxConfiguracoes.Size = new System.Drawing.Size(935, 70);
            this.GbxConfiguracoes.TabIndex = 4;
            this.GbxConfiguracoes.TabStop = false;
            this.GbxConfiguracoes.Text = "Configuração Atual";
            // 
            // LblTitUrlApi
            // 
            this.LblTitUrlApi.AutoSize = true;
            this.LblTitUrlApi.Location = new System.Drawing.Point(233, 19);
            this.LblTitUrlApi.Name = "LblTitUrlApi";
            this.LblTitUrlApi.Size = new System.Drawing.Size(83, 15);
            this.LblTitUrlApi.TabIndex = 19;
            this.LblTitUrlApi.Text = "Endereço URL:";
            // 
            // LblIdEmpresa
            // 
            this.LblIdEmpresa.AutoSize = true;
            this.LblIdEmpresa.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.LblIdEmpresa.Location = new System.Drawing.Point(106, 19);
            this.LblIdEmpresa.Name = "LblIdEmpresa";
            this.LblIdEmpresa.Size = new System.Drawing.Size(65, 15);
            this.LblIdEmpresa.TabIndex = 18;
            this.LblIdEmpresa.Text = "IdEmpresa";
            // 
            // LblEmpresa
            // 
            this.LblEmpresa.AutoSize = true;
            this.LblEmpresa.Location = new System.Drawing.Point(31, 19);
            this.LblEmpresa.Name = "LblEmpresa";
            this.LblEmpresa.Size = new System.Drawing.Size(71, 15);
            this.LblEmpresa.TabIndex = 17;
            this.LblEmpresa.Text = "Id Empresa :";
            // 
            // LblUrlApi
            // 
            this.LblUrlApi.AutoSize = true;
            this.LblUrlApi.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.LblUrlApi.Location = new System.Drawing.Point(322, 19);
            this.LblUrlApi.Name = "LblUrlApi";
            this.LblUrlApi.Size = new System.Drawing.Size(45, 15);
            this.LblUrlApi.TabIndex = 16;
            this.LblUrlApi.Text = "Url Api";
            // 
            // BWCommercePlus
            // 
            this.BWCommercePlus.WorkerSupportsCancellation = true;
            this.BWCommercePlus.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BWCommercePlus_DoWork);
            this.BWCommercePlus.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BWCommercePlus_RunWorkerCompleted);
            // 
            // ucCommercePlus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.GbxEspecificos);
            this.Controls.Add(this.GbxConfiguracoes);
            this.Controls.Add(this.PanCommercePlus);
            this.Name = "ucCommercePlus";
            this.Size = new System.Drawing.Size(935, 204);
            this.PanCommercePlus.ResumeLayout(false);
            this.PanCommercePlus.PerformLayout();
            this.GbxEspecificos.ResumeLayout(false);
            this.GbxEspecificos.PerformLayout();
            this.GbxConfiguracoes.ResumeLayout(false);
            this.GbxConfiguracoes.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel PanCommercePlus;
        private System.Windows.Forms.Label LblTituloCommercePlus;
        private System.Windows.Forms.GroupBox GbxEspecificos;
        private System.Windows.Forms.Label LblPrecoEspecifico;
        private System.Windows.Forms.Label LblPrecoAEnviar;
        private System.Windows.Forms.GroupBox GbxConfiguracoes;
        private System.Windows.Forms.Label LblTitUrlApi;
        private System.Windows.Forms.Label LblIdEmpresa;
        private System.Windows.Forms.Label LblEmpresa;
        private System.Windows.Forms.Label LblUrlApi;
        private System.ComponentModel.BackgroundWorker BWCommercePlus;
    }
}
