namespace IntegracaoB2B.Components.Obdador
{
    partial class ucObdador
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
            PanObdador = new System.Windows.Forms.Panel();
            LblTituloObdador = new System.Windows.Forms.Label();
            GbxEspecificos = new System.Windows.Forms.GroupBox();
            LblPrecoVendaSelecionado = new System.Windows.Forms.Label();
            LblPrecoAEnviar = new System.Windows.Forms.Label();
            GbxConfiguracoes = new System.Windows.Forms.GroupBox();
            LblTitUrlApi = new System.Windows.Forms.Label();
            LblIdEmpresa = new System.Windows.Forms.Label();
            LblEmpresa = new System.Windows.Forms.Label();
            LblUrlApi = new System.Windows.Forms.Label();
            BWObdador = new System.ComponentModel.BackgroundWorker();
            PanObdador.SuspendLayout();
            GbxEspecificos.SuspendLayout();
            GbxConfiguracoes.SuspendLayout();
            SuspendLayout();
            // 
            // PanObdador
            // 
            PanObdador.Controls.Add(LblTituloObdador);
            PanObdador.Dock = System.Windows.Forms.DockStyle.Top;
            PanObdador.Location = new System.Drawing.Point(0, 0);
            PanObdador.Name = "PanObdador";
            PanObdador.Size = new System.Drawing.Size(935, 71);
            PanObdador.TabIndex = 2;
            // 
            // LblTituloObdador
            // 
            LblTituloObdador.AutoSize = true;
            LblTituloObdador.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            LblTituloObdador.Location = new System.Drawing.Point(372, 18);
            LblTituloObdador.Name = "LblTituloObdador";
            LblTituloObdador.Size = new System.Drawing.Size(191, 21);
            LblTituloObdador.TabIndex = 18;
            LblTituloObdador.Text = "Configurações Obdador";
            // 
            // GbxEspecificos
            // 
            GbxEspecificos.Controls.Add(LblPrecoVendaSelecionado);
            GbxEspecificos.Controls.Add(LblPrecoAEnviar);
            GbxEspecificos.Dock = System.Windows.Forms.DockStyle.Top;
            GbxEspecificos.Location = new System.Drawing.Point(0, 71);
            GbxEspecificos.Name = "GbxEspecificos";
            GbxEspecificos.Size = new System.Drawing.Size(935, 57);
            GbxEspecificos.TabIndex = 4;
            GbxEspecificos.TabStop = false;
            GbxEspecificos.Text = "Atualizações Específicas";
            // 
            // LblPrecoVendaSelecionado
            // 
            LblPrecoVendaSelecionado.AutoSize = true;
            LblPrecoVendaSelecionado.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            LblPrecoVendaSelecionado.Location = new System.Drawing.Point(138, 19);
            LblPrecoVendaSelecionado.Name = "LblPrecoVendaSelecionado";
            LblPrecoVendaSelecionado.Size = new System.Drawing.Size(140, 15);
            LblPrecoVendaSelecionado.TabIndex = 22;
            LblPrecoVendaSelecionado.Text = "PrecoVendaSelecionado";
            // 
            // LblPrecoAEnviar
            // 
            LblPrecoAEnviar.AutoSize = true;
            LblPrecoAEnviar.Location = new System.Drawing.Point(31, 19);
            LblPrecoAEnviar.Name = "LblPrecoAEnviar";
            LblPrecoAEnviar.Size = new System.Drawing.Size(101, 15);
            LblPrecoAEnviar.TabIndex = 21;
            LblPrecoAEnviar.Text = "Tipo Preço Enviar:";
            // 
            // GbxConfiguracoes
            // 
            GbxConfiguracoes.Controls.Add(LblTitUrlApi);
            GbxConfiguracoes.Controls.Add(LblIdEmpresa);
            GbxConfiguracoes.Controls.Add(LblEmpresa);
            GbxConfiguracoes.Controls.Add(LblUrlApi);
            GbxConfiguracoes.Dock = System.Windows.Forms.DockStyle.Bottom;
            GbxConfiguracoes.Location = new System.Drawing.Point(0, 134);
            GbxConfiguracoes.Name = "GbxConfiguracoes";
            GbxConfiguracoes.Size = new System.Drawing.Size(935, 70);
            GbxConfiguracoes.TabIndex = 5;
            GbxConfiguracoes.TabStop = false;
            GbxConfiguracoes.Text = "Configuração Atual";
            // 
            // LblTitUrlApi
            // 
            LblTitUrlApi.AutoSize = true;
            LblTitUrlApi.Location = new System.Drawing.Point(233, 19);
            LblTitUrlApi.Name = "LblTitUrlApi";
            LblTitUrlApi.Size = new System.Drawing.Size(83, 15);
            LblTitUrlApi.TabIndex = 19;
            LblTitUrlApi.Text = "Endereço URL:";
            // 
            // LblIdEmpresa
            // 
            LblIdEmpresa.AutoSize = true;
            LblIdEmpresa.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            LblIdEmpresa.Location = new System.Drawing.Point(106, 19);
            LblIdEmpresa.Name = "LblIdEmpresa";
            LblIdEmpresa.Size = new System.Drawing.Size(65, 15);
            LblIdEmpresa.TabIndex = 18;
            LblIdEmpresa.Text = "IdEmpresa";
            // 
            // LblEmpresa
            // 
            LblEmpresa.AutoSize = true;
            LblEmpresa.Location = new System.Drawing.Point(31, 19);
            LblEmpresa.Name = "LblEmpresa";
            LblEmpresa.Size = new System.Drawing.Size(71, 15);
            LblEmpresa.TabIndex = 17;
            LblEmpresa.Text = "Id Empresa :";
            // 
            // LblUrlApi
            // 
            LblUrlApi.AutoSize = true;
            LblUrlApi.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            LblUrlApi.Location = new System.Drawing.Point(322, 19);
            LblUrlApi.Name = "LblUrlApi";
            LblUrlApi.Size = new System.Drawing.Size(45, 15);
            LblUrlApi.TabIndex = 16;
            LblUrlApi.Text = "Url Api";
            // 
            // BWObdador
            // 
            BWObdador.WorkerSupportsCancellation = true;
            BWObdador.DoWork += BWObdador_DoWork;
            BWObdador.RunWorkerCompleted += BWObdador_RunWorkerCompleted;
            // 
            // ucObdador
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(GbxConfiguracoes);
            Controls.Add(GbxEspecificos);
            Controls.Add(PanObdador);
            Name = "ucObdador";
            Size = new System.Drawing.Size(935, 204);
            PanObdador.ResumeLayout(false);
            PanObdador.PerformLayout();
            GbxEspecificos.ResumeLayout(false);
            GbxEspecificos.PerformLayout();
            GbxConfiguracoes.ResumeLayout(false);
            GbxConfiguracoes.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.Panel PanObdador;
        private System.Windows.Forms.Label LblTituloObdador;
        private System.Windows.Forms.GroupBox GbxEspecificos;
        private System.Windows.Forms.GroupBox GbxConfiguracoes;
        private System.Windows.Forms.Label LblTitUrlApi;
        private System.Windows.Forms.Label LblIdEmpresa;
        private System.Windows.Forms.Label LblEmpresa;
        private System.Windows.Forms.Label LblUrlApi;
        private System.Windows.Forms.Label LblPrecoVendaSelecionado;
        private System.Windows.Forms.Label LblPrecoAEnviar;
        private System.ComponentModel.BackgroundWorker BWObdador;
    }
}
