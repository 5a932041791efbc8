namespace IntegracaoB2B
{
    partial class FormPrincipal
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPrincipal));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panelConfiguracao = new System.Windows.Forms.Panel();
            this.LblMinutos = new System.Windows.Forms.Label();
            this.ComboTempoSincronizar = new System.Windows.Forms.ComboBox();
            this.LblTempoSincronizacao = new System.Windows.Forms.Label();
            this.BtnFinalizar = new System.Windows.Forms.Button();
            this.BtnIniciar = new System.Windows.Forms.Button();
            this.GbxLog = new System.Windows.Forms.GroupBox();
            this.LbxLog = new System.Windows.Forms.ListBox();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.groupBox1.SuspendLayout();
            this.GbxLog.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.panelConfiguracao);
            this.groupBox1.Controls.Add(this.LblMinutos);
            this.groupBox1.Controls.Add(this.ComboTempoSincronizar);
            this.groupBox1.Controls.Add(this.LblTempoSincronizacao);
            this.groupBox1.Controls.Add(this.BtnFinalizar);
            this.groupBox1.Controls.Add(this.BtnIniciar);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(793, 321);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Configurações";
            // 
            // panelConfiguracao
            // 
            this.panelConfiguracao.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelConfiguracao.Location = new System.Drawing.Point(12, 91);
            this.panelConfiguracao.Name = "panelConfiguracao";
            this.panelConfiguracao.Size = new System.Drawing.Size(769, 208);
            this.panelConfiguracao.TabIndex = 12;
            // 
            // LblMinutos
            // 
            this.LblMinutos.AutoSize = true;
            this.LblMinutos.Location = new System.Drawing.Point(192, 22);
            this.LblMinutos.Name = "LblMinutos";
            this.LblMinutos.Size = new System.Drawing.Size(51, 15);
            this.LblMinutos.TabIndex = 11;
            this.LblMinutos.Text = "Minutos";
            // 
            // ComboTempoSincronizar
            // 
            this.ComboTempoSincronizar.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboTempoSincronizar.FormattingEnabled = true;
            this.ComboTempoSincronizar.Items.AddRange(new object[] {
            "60",
            "30",
            "15",
            "10",
            "5",
            "1"});
            this.ComboTempoSincronizar.Location = new System.Drawing.Point(124, 19);
            this.ComboTempoSincronizar.Name = "ComboTempoSincronizar";
            this.ComboTempoSincronizar.Size = new System.Drawing.Size(62, 23);
            this.ComboTempoSincronizar.TabIndex = 10;
            this.ComboTempoSincronizar.SelectedIndexChanged += new System.EventHandler(this.ComboTempoSincronizar_SelectedIndexChanged);
            // 
            // LblTempoSincronizacao
            // 
            this.LblTempoSincronizacao.AutoSize = true;
            this.LblTempoSincronizacao.Location = new System.Drawing.Point(18, 22);
            this.LblTempoSincronizacao.Name = "LblTempoSincronizacao";
            this.LblTempoSincronizacao.Size = new System.Drawing.Size(102, 15);
            this.LblTempoSincronizacao.TabIndex = 9;
            this.LblTempoSincronizacao.Text = "Sincronizar a cada";
            // 
            // BtnFinalizar
            // 
            this.BtnFinalizar.Enabled = false;
            this.BtnFinalizar.Location = new System.Drawing.Point(125, 48);
            this.BtnFinalizar.Name = "BtnFinalizar";
            this.BtnFinalizar.Size = new System.Drawing.Size(75, 23);
            this.BtnFinalizar.TabIndex = 8;
            this.BtnFinalizar.Text = "Finalizar";
            this.BtnFinalizar.UseVisualStyleBackColor = true;
            this.BtnFinalizar.Click += new System.EventHandler(this.BtnFinalizar_Click);
            // 
            // BtnIniciar
            // 
            this.BtnIniciar.Location = new System.Drawing.Point(29, 48);
            this.BtnIniciar.Name = "BtnIniciar";
            this.BtnIniciar.Size = new System.Drawing.Size(90, 23);
            this.BtnIniciar.TabIndex = 7;
            this.BtnIniciar.Text = "Iniciar Serviço";
            this.BtnIniciar.UseVisualStyleBackColor = true;
            this.BtnIniciar.Click += new System.EventHandler(this.BtnIniciar_Click);
            // 
            // GbxLog
            // 
            this.GbxLog.Controls.Add(this.LbxLog);
            this.GbxLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GbxLog.Location = new System.Drawing.Point(0, 321);
            this.GbxLog.Name = "GbxLog";
            this.GbxLog.Size = new System.Drawing.Size(793, 191);
            this.GbxLog.TabIndex = 7;
            this.GbxLog.TabStop = false;
            this.GbxLog.Text = "Log de Execuções";
            // 
            // LbxLog
            // 
            this.LbxLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LbxLog.FormattingEnabled = true;
            this.LbxLog.HorizontalScrollbar = true;
            this.LbxLog.ItemHeight = 15;
            this.LbxLog.Location = new System.Drawing.Point(3, 19);
            this.LbxLog.Name = "LbxLog";
            this.LbxLog.Size = new System.Drawing.Size(787, 169);
            this.LbxLog.TabIndex = 0;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyIcon1.BalloonTipText = "em Execução";
            this.notifyIcon1.BalloonTipTitle = "Integração Ixvinia x eCommerce";
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Integração Ixvinia x eCommerce";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIcon1_MouseDoubleClick);
            // 
            // FormPrincipal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(793, 512);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.Controls.Add(this.GbxLog);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormPrincipal";
            this.Text = "Api de Integrações";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormPrincipal_FormClosing);
            this.Load += new System.EventHandler(this.FormPrincipal_Load);
            this.Resize += new System.EventHandler(this.FormPrincipal_Resize);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.GbxLog.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label LblMinutos;
        private System.Windows.Forms.ComboBox ComboTempoSincronizar;
        private System.Windows.Forms.Label LblTempoSincronizacao;
        private System.Windows.Forms.Button BtnFinalizar;
        private System.Windows.Forms.Button BtnIniciar;
        private System.Windows.Forms.GroupBox GbxLog;
        private System.Windows.Forms.ListBox LbxLog;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.Panel panelConfiguracao;
    }
}
