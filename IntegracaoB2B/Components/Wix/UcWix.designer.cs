using System.Windows.Forms;

namespace IntegracaoB2B.Components.Wix
{
    partial class UcWix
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
            this.PanWix = new System.Windows.Forms.Panel();
            this.LblTituloWix = new System.Windows.Forms.Label();
            this.GbxEspecificos = new System.Windows.Forms.GroupBox();
            this.LblPrecoVendaSelecionado = new System.Windows.Forms.Label();
            this.LblPrecoAEnviar = new System.Windows.Forms.Label();
            this.GbxConfiguracoes = new System.Windows.Forms.GroupBox();
            this.LblTitUrlApi = new System.Windows.Forms.Label();
            this.LblIdEmpresa = new System.Windows.Forms.Label();
            this.LblEmpresa = new System.Windows.Forms.Label();
            this.LblUrlApi = new System.Windows.Forms.Label();
            this.BWWix = new System.ComponentModel.BackgroundWorker();
            this.PanWix.SuspendLayout();
            this.GbxEspecificos.SuspendLayout();
            this.GbxConfiguracoes.SuspendLayout();
            this.SuspendLayout();
            // 
            // PanWix
            // 
            this.PanWix.Controls.Add(this.LblTituloWix);
            this.PanWix.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanWix.Location = new System.Drawing.Point(0, 0);
            this.PanWix.Name = "PanWix";
            this.PanWix.Size = new System.Drawing.Size(935, 71);
            this.PanWix.TabIndex = 2;
            // 
            // LblTituloWix
            // 
            this.LblTituloWix.AutoSize = true;
            this.LblTituloWix.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.LblTituloWix.Location = new System.Drawing.Point(372, 18);
            this.LblTituloWix.Name = "LblTituloWix";
            this.LblTituloWix.Size = new System.Drawing.Size(191, 21);
            this.LblTituloWix.TabIndex = 18;
            this.LblTituloWix.Text = "Configurações Wix";
            // 
            // GbxEspecificos
            // 
            this.GbxEspecificos.Controls.Add(this.LblPrecoVendaSelecionado);
            this.GbxEspecificos.Controls.Add(this.LblPrecoAEnviar);
            this.GbxEspecificos.Dock = System.Windows.Forms.DockStyle.Top;
            this.GbxEspecificos.Location = new System.Drawing.Point(0, 71);
            this.GbxEspecificos.Name = "GbxEspecificos";
            this.GbxEspecificos.Size = new System.Drawing.Size(935, 57);
            this.GbxEspecificos.TabIndex = 4;
            this.GbxEspecificos.TabStop = false;
            this.GbxEspecificos.Text = "Atualizações Específicas";
            // 
            // LblPrecoVendaSelecionado
            // 
            this.LblPrecoVendaSelecionado.AutoSize = true;
            this.LblPrecoVendaSelecionado.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.LblPrecoVendaSelecionado.Location = new System.Drawing.Point(138, 19);
            this.LblPrecoVendaSelecionado.Name = "LblPrecoVendaSelecionado";
            this.LblPrecoVendaSelecionado.Size = new System.Drawing.Size(140, 15);
            this.LblPrecoVendaSelecionado.TabIndex = 22;
            this.LblPrecoVendaSelecionado.Text = "PrecoVendaSelecionado";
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
            this.GbxConfiguracoes.TabIndex = 5;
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
            // BWWix
            // 
            this.BWWix.WorkerSupportsCancellation = true;
            this.BWWix.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BWWix_DoWork);
            this.BWWix.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BWWix_RunWorkerCompleted);
            // 
            // UcWix
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.GbxConfiguracoes);
            this.Controls.Add(this.GbxEspecificos);
            this.Controls.Add(this.PanWix);
            this.Name = "ucWix";
            this.Size = new System.Drawing.Size(935, 204);
            this.PanWix.ResumeLayout(false);
            this.PanWix.PerformLayout();
            this.GbxEspecificos.ResumeLayout(false);
            this.GbxEspecificos.PerformLayout();
            this.GbxConfiguracoes.ResumeLayout(false);
            this.GbxConfiguracoes.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Panel PanWix;
        private Label LblTituloWix;
        private GroupBox GbxEspecificos;
        private Label LblPrecoVendaSelecionado;
        private Label LblPrecoAEnviar;
        private GroupBox GbxConfiguracoes;
        private Label LblTitUrlApi;
        private Label LblIdEmpresa;
        private Label LblEmpresa;
        private Label LblUrlApi;
        private System.ComponentModel.BackgroundWorker BWWix;
    }
}
