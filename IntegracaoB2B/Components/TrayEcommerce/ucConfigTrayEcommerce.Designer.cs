namespace IntegracaoB2B.Components.TrayEcommerce
{
    partial class ucConfigTrayEcommerce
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
            this.GbxEspecificos = new System.Windows.Forms.GroupBox();
            this.labelDestinatarioEmail = new System.Windows.Forms.Label();
            this.LblEmail = new System.Windows.Forms.Label();
            this.labelPrecoEspecifico = new System.Windows.Forms.Label();
            this.LblPrecoEspecifico = new System.Windows.Forms.Label();
            this.GbxConfiguracoes = new System.Windows.Forms.GroupBox();
            this.labelModoFuncionamento = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelIdEmpresa = new System.Windows.Forms.Label();
            this.LblIdEmpresa = new System.Windows.Forms.Label();
            this.labelUrlApiTray = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.BWTrayECommerce = new System.ComponentModel.BackgroundWorker();
            this.GbxEspecificos.SuspendLayout();
            this.GbxConfiguracoes.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // GbxEspecificos
            // 
            this.GbxEspecificos.Controls.Add(this.labelDestinatarioEmail);
            this.GbxEspecificos.Controls.Add(this.LblEmail);
            this.GbxEspecificos.Controls.Add(this.labelPrecoEspecifico);
            this.GbxEspecificos.Controls.Add(this.LblPrecoEspecifico);
            this.GbxEspecificos.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.GbxEspecificos.Location = new System.Drawing.Point(0, 77);
            this.GbxEspecificos.Name = "GbxEspecificos";
            this.GbxEspecificos.Size = new System.Drawing.Size(935, 57);
            this.GbxEspecificos.TabIndex = 1;
            this.GbxEspecificos.TabStop = false;
            this.GbxEspecificos.Text = "Atualizações Específicas";
            // 
            // labelDestinatarioEmail
            // 
            this.labelDestinatarioEmail.AutoSize = true;
            this.labelDestinatarioEmail.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelDestinatarioEmail.Location = new System.Drawing.Point(502, 19);
            this.labelDestinatarioEmail.Name = "labelDestinatarioEmail";
            this.labelDestinatarioEmail.Size = new System.Drawing.Size(104, 15);
            this.labelDestinatarioEmail.TabIndex = 26;
            this.labelDestinatarioEmail.Text = "DestinatarioEmail";
            // 
            // LblEmail
            // 
            this.LblEmail.AutoSize = true;
            this.LblEmail.Location = new System.Drawing.Point(396, 19);
            this.LblEmail.Name = "LblEmail";
            this.LblEmail.Size = new System.Drawing.Size(100, 15);
            this.LblEmail.TabIndex = 25;
            this.LblEmail.Text = "Enviar email para:";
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
            this.GbxConfiguracoes.Controls.Add(this.labelModoFuncionamento);
            this.GbxConfiguracoes.Controls.Add(this.label2);
            this.GbxConfiguracoes.Controls.Add(this.labelIdEmpresa);
            this.GbxConfiguracoes.Controls.Add(this.LblIdEmpresa);
            this.GbxConfiguracoes.Controls.Add(this.labelUrlApiTray);
            this.GbxConfiguracoes.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.GbxConfiguracoes.Location = new System.Drawing.Point(0, 134);
            this.GbxConfiguracoes.Name = "GbxConfiguracoes";
            this.GbxConfiguracoes.Size = new System.Drawing.Size(935, 70);
            this.GbxConfiguracoes.TabIndex = 2;
            this.GbxConfiguracoes.TabStop = false;
            this.GbxConfiguracoes.Text = "Configuração Atual";
            // 
            // labelModoFuncionamento
            // 
            this.labelModoFuncionamento.AutoSize = true;
            this.labelModoFuncionamento.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelModoFuncionamento.Location = new System.Drawing.Point(368, 19);
            this.labelModoFuncionamento.Name = "labelModoFuncionamento";
            this.labelModoFuncionamento.Size = new System.Drawing.Size(125, 15);
            this.labelModoFuncionamento.TabIndex = 20;
            this.labelModoFuncionamento.Text = "ModoFuncionamento";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(233, 19);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(129, 15);
            this.label2.TabIndex = 19;
            this.label2.Text = "Modo Funcionamento:";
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
            // labelUrlApiTray
            // 
            this.labelUrlApiTray.AutoSize = true;
            this.labelUrlApiTray.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labelUrlApiTray.Location = new System.Drawing.Point(128, 0);
            this.labelUrlApiTray.Name = "labelUrlApiTray";
            this.labelUrlApiTray.Size = new System.Drawing.Size(71, 15);
            this.labelUrlApiTray.TabIndex = 16;
            this.labelUrlApiTray.Text = "Url Api Tray";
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
            this.label1.Location = new System.Drawing.Point(339, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(227, 21);
            this.label1.TabIndex = 18;
            this.label1.Text = "Configurações Tray Sistemas";
            // 
            // BWTrayECommerce
            // 
            this.BWTrayECommerce.WorkerSupportsCancellation = true;
            this.BWTrayECommerce.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BWTrayECommerce_DoWork);
            this.BWTrayECommerce.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BWTrayECommerce_RunWorkerCompleted);
            // 
            // ucConfigTrayEcommerce
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.GbxEspecificos);
            this.Controls.Add(this.GbxConfiguracoes);
            this.Name = "ucConfigTrayEcommerce";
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

        private System.Windows.Forms.GroupBox GbxEspecificos;
        private System.Windows.Forms.Label labelDestinatarioEmail;
        private System.Windows.Forms.Label LblEmail;
        private System.Windows.Forms.Label labelPrecoEspecifico;
        private System.Windows.Forms.Label LblPrecoEspecifico;
        private System.Windows.Forms.GroupBox GbxConfiguracoes;
        private System.Windows.Forms.Label labelModoFuncionamento;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelIdEmpresa;
        private System.Windows.Forms.Label LblIdEmpresa;
        private System.Windows.Forms.Label labelUrlApiTray;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.ComponentModel.BackgroundWorker BWTrayECommerce;
    }
}
