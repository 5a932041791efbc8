/*
 * Reads the invoices queued for synchronization to the configured platform from the ERP database
 * and maps each row into a DTO. The async query method builds the SQL and opens the shared
 * connection if it is closed. It runs the query through Dapper as dynamic rows and hands them to
 * GerarLayout, which converts each row with GerarDadosNota and drops null results. Any failure is
 * rethrown as a plain Exception whose message joins the outer and inner messages.
 */
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using Portal.LanriZo.Models.ErpWeb;
using System.Data;
using System.Text;

namespace Portal.LanriZo.Repository
{
    public class NotaFiscalRepository : INotaFiscalRepository
    {
        /// <summary>
        /// The connection is injected and opened on demand when its state is Closed; this class
        /// does not close it.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        private readonly IConfigLanriZo _configLanriZo;

        public NotaFiscalRepository(IDbConnection dbConnection, IConfigLanriZo configLanriZo)
        {
            _dbConnection = dbConnection;
            _configLanriZo = configLanriZo;
        }

        #region Métodos Existentes

        public async Task<List<NotaFiscalDTO>> GetNotasFiscaisPendentesSincronizacao()
        {
            try
            {
                var SQL = new StringBuilder();
                var Params = new Dictionary<string, object>();
                SQL.AppendLine("Select Sinc.IdNotaFiscal, Sinc.IdPlataforma,");
                SQL.AppendLine("       NF.Serie, NF.NumeroDocumento, NF.Especie, NF.DataEmissao,");
                SQL.AppendLine("       NF.NFeChaveAcesso, IsNull(E.NumInscricaoEstadual, '') as NumInscricao, NFe.NFeXML,");
                SQL.AppendLine("       IsNull(T.RazaoSocial, '') as NomeTransportadora, '' as FormaEnvio, '' as UrlRastreio,");
                // These constant columns exist only so that every row carries the fields the DTO
                // mapping reads.
                SQL.AppendLine("       '' as CodRastreio, 'Faturado' as Status, IsNull(NFP.IdPedido, 0) as IdPedido, Sinc.DataCriacao ");
                SQL.AppendLine("from plSincNotaFiscal Sinc ");
                // Although this is a left join, the filter on NF.IdNotaFiscal below drops any
                // queue entry without a matching outgoing invoice of company 1.
                SQL.AppendLine("left join fiNotaFiscal NF on NF.IdNotaFiscal = Sinc.IdNotaFiscal");
                SQL.AppendLine("                         and NF.TipoMovimento = 2");
                SQL.AppendLine("                         and NF.IdEmpresa = 1");
                // An invoice linked to several orders yields one row per order, and each row
                // becomes its own DTO.
                SQL.AppendLine("left join fiNotaFiscalPedido NFP on NFP.IdNotaFiscal = NF.IdNotaFiscal ");
                SQL.AppendLine("left join tbEntidade E on E.IdEntidade = NF.IdEntidade ");
                SQL.AppendLine("left join tbEntidade T on T.IdEntidade = NF.IdTransportadora ");
                SQL.AppendLine("left join fiNotaFiscalEletronica NFe on NFe.IdNotaFiscal = NF.IdNotaFiscal ");
                SQL.AppendLine("where Sinc.IdPlataforma = @Plataforma");
                SQL.AppendLine("  and Sinc.FlagAtualizado = 0");
                // IsNull turns a missing electronic record into 0, so only invoices with protocol
                // type 1 pass.
                SQL.AppendLine("  and IsNull(NFe.TipoProtocolo, 0) = 1");
                SQL.AppendLine("  and NF.IdNotaFiscal is not null");
                Params.Add("@Plataforma", _configLanriZo.IdPlataforma);

                if(_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                var notas = await _dbConnection.QueryAsync<dynamic>(SQL.ToString(), Params);
                // The mapping runs synchronously; Task.FromResult only wraps its list so it can be
                // awaited.
                return await Task.FromResult(GerarLayout(notas));
            }
            catch (Exception ex)
            {
                string ErMsg = "Erro ao obter notas fiscais pendentes de sincronização:";
                if (ex.InnerException != null)
                {
                    ErMsg += " " + ex.Message + " - " + ex.InnerException.Message;
                }
                else
                {
                    ErMsg += " " + ex.Message;
                }
                // The new exception carries only the combined text, not the original exception
                // object or its type.
                throw new Exception(ErMsg);
            }
        }

        /// <summary>
        /// Empty input gives an empty list, and null rows are skipped rather than added.
        /// </summary>
        public List<NotaFiscalDTO> GerarLayout(IEnumerable<dynamic> lista)
        {
            var nfs = new List<NotaFiscalDTO>();

            foreach (var nota in lista)
            {
                var dadosNota = GerarDadosNota(nota);
                if (dadosNota != null)
                    nfs.Add(dadosNota);
            }

            return nfs;
        }

        #endregion

        private static NotaFiscalDTO GerarDadosNota(dynamic dynNota)
        {
            if (dynNota == null)
                return null;

            // The XML is sent as Base64 of its UTF-8 bytes, so "<a/>" becomes "PGEvPg=="; a null
            // or empty value is not encoded.
            string NFeXml = DynamicUtil.ToString(dynNota.NFeXML);

            if (!string.IsNullOrEmpty(NFeXml))
            {
                var bytes = Encoding.UTF8.GetBytes(NFeXml);
                NFeXml = Convert.ToBase64String(bytes);
            }

            // Each property is read by the column alias used in the query, so renaming an alias
            // there requires the same change here.
            var notaFiscal = new NotaFiscalDTO
            {
                IdNotaFiscal = DynamicUtil.ToInt(dynNota.IdNotaFiscal),
                IdPlataforma = DynamicUtil.ToInt(dynNota.IdPlataforma),
                Serie = DynamicUtil.ToString(dynNota.Serie),
                NumeroDocumento = DynamicUtil.ToInt(dynNota.NumeroDocumento),
                Especie = DynamicUtil.ToString(dynNota.Especie),
                DataEmissao = DynamicUtil.ToDateTime(dynNota.DataEmissao),
                ChaveDeAcesso = DynamicUtil.ToString(dynNota.NFeChaveAcesso),
                NumInscricao = DynamicUtil.ToString(dynNota.NumInscricao),
                NFeXml = NFeXml,
                NomeTransportadora = DynamicUtil.ToString(dynNota.NomeTransportadora),
                FormaEnvio = DynamicUtil.ToString(dynNota.FormaEnvio),
                UrlRastreio = DynamicUtil.ToString(dynNota.UrlRastreio),
                CodRastreio = DynamicUtil.ToString(dynNota.CodRastreio),
                Status = DynamicUtil.ToString(dynNota.Status),
                IdPedido = DynamicUtil.ToInt(dynNota.IdPedido),
                DataCriacao = DynamicUtil.ToDateTime(dynNota.DataCriacao),
            };

            return notaFiscal;
        }
    }
}
