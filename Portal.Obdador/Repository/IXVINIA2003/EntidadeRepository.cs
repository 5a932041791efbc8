/*
 * Reads the pending entity queue (SincEntidade) for the configured platform, turns each row into
 * an Entidade, marks rows as synchronised, and looks up carrier data for a single entity.
 * GetClientesPendentes and GetFornecedoresPendentes run the same join and differ only in the
 * first-letter filter on the queue code. Their rows pass through the list overload of
 * GetLayoutEntidade, which calls the single-row overload. The caller then passes each Entidade
 * back to AtualizarSincEntidade, which relies on the DataCriacao read earlier. All methods share
 * one IDbConnection, open it only when it is closed and never close it. Errors are saved through
 * RegistraLog.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalObdador;
using Portal.Obdador.Models.IXVINIA2003;
using System.Threading.Tasks;
using System.Text;

namespace Portal.Obdador.Repository.IXVINIA2003
{
    public class EntidadeRepository : IEntidadeRepository
    {
        /// <summary>
        /// Shared by every method; each one opens it only when State is Closed and leaves it open
        /// afterwards.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        private readonly IConfigObdador _configObdador;
        private readonly ILogIntegracaoRepository _logIntegracaoRepository;

        public EntidadeRepository(IDbConnection dbConnection, IConfigObdador configObdador, ILogIntegracaoRepository logIntegracaoRepository)
        {
            _dbConnection = dbConnection;
            _configObdador = configObdador;
            _logIntegracaoRepository = logIntegracaoRepository;
        }

        /// <summary>
        /// Returns one Entidade per pending queue row whose code starts with 'C'. Two pending rows
        /// for the same entity give two entries, each with its own DataCriacao.
        /// </summary>
        public async Task<List<Entidade>> GetClientesPendentes()
        {
            try
            {
                var sqlComando = new StringBuilder();
                var parametros = new Dictionary<string, dynamic>();

                sqlComando.AppendLine("Select E.Codigo, E.RazaoSocial, E.TipoPessoa, E.NumCnpj,");
                sqlComando.AppendLine("      E.NumInscricao, E.Telefone1, E.Telefone2, E.Email,");
                sqlComando.AppendLine("  E.Endereco, E.NumeroEndereco, E.Complemento, E.Bairro,");
                sqlComando.AppendLine("   E.Cep, C.CodIBGE, Coalesce(Cont.Nome, '') as Contato,");
                sqlComando.AppendLine("   S.DataCriacao ");
                sqlComando.AppendLine("from SincEntidade S ");
                sqlComando.AppendLine("left join Entidades E on E.Codigo = S.CodEntidade ");
                sqlComando.AppendLine("left join Cidades C on C.Codigo = E.CodCidade ");
                sqlComando.AppendLine("left join Contatos Cont on Cont.CodEntidade = E.Codigo");
                sqlComando.AppendLine("     and Cont.Codigo = (Select Top 1 Codigo from Contatos ContAux");
                sqlComando.AppendLine("                         where ContAux.CodEntidade = E.Codigo)");
                sqlComando.AppendLine("where S.FlagAtualizado = 0");
                sqlComando.AppendLine("  and S.CodPlataforma = @Plataforma");
                // Together with the left join, this drops queue rows whose CodEntidade has no
                // match in Entidades. The next condition also drops entities whose RazaoSocial is
                // empty or null, because a comparison with null is not true.
                sqlComando.AppendLine("  and E.Codigo is not null");
                // For example, 'C0001' is returned here, while 'F0001' and 'T0001' are returned
                // only by GetFornecedoresPendentes.
                sqlComando.AppendLine("  and Substring(S.CodEntidade, 1, 1) = 'C'");
                sqlComando.AppendLine("  and E.RazaoSocial <> ''");

                parametros.Add("@Plataforma", _configObdador.CodigoPlataforma);

                // Other states, such as Open, are left alone, so a connection already opened by
                // another method is reused.
                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var lista = await _dbConnection.QueryAsync<dynamic>(sqlComando.ToString(), parametros);

                // The mapping is synchronous; Task.FromResult only wraps the finished list. If no
                // rows match, the result is an empty list, not null.
                return await Task.FromResult(GetLayoutEntidade(lista));
            }
            catch (Exception ex)
            {
                // Operacao 0 and an empty Chave are used because the failure concerns the whole
                // query and not one entity. RegistraLog fills in the date, table and platform.
                var log = new LogIntegracao
                {
                    Operacao = 0,
                    Observacoes = "Erro ao obter Lista de Entidades: " + ex.Message,
                    Chave = string.Empty,
                };

                RegistraLog(log);

                // Only the message text reaches the caller; the original exception is not attached
                // as an inner exception.
                throw new Exception(log.Observacoes);
            }
        }

        /// <summary>
        /// Same query and mapping as GetClientesPendentes; only the queue-code prefix filter
        /// differs.
        /// </summary>
        public async Task<List<Entidade>> GetFornecedoresPendentes()
        {
            try
            {
                var sqlComando = new StringBuilder();
                var parametros = new Dictionary<string, dynamic>();

                sqlComando.AppendLine("Select E.Codigo, E.RazaoSocial, E.TipoPessoa, E.NumCnpj,");
                sqlComando.AppendLine("      E.NumInscricao, E.Telefone1, E.Telefone2, E.Email,");
                sqlComando.AppendLine("  E.Endereco, E.NumeroEndereco, E.Complemento, E.Bairro,");
                sqlComando.AppendLine("   E.Cep, C.CodIBGE, Coalesce(Cont.Nome, '') as Contato,");
                sqlComando.AppendLine("   S.DataCriacao ");
                sqlComando.AppendLine("from SincEntidade S ");
                sqlComando.AppendLine("left join Entidades E on E.Codigo = S.CodEntidade ");
                sqlComando.AppendLine("left join Cidades C on C.Codigo = E.CodCidade ");
                sqlComando.AppendLine("left join Contatos Cont on Cont.CodEntidade = E.Codigo");
                sqlComando.AppendLine("     and Cont.Codigo = (Select Top 1 Codigo from Contatos ContAux");
                sqlComando.AppendLine("                         where ContAux.CodEntidade = E.Codigo)");
                sqlComando.AppendLine("where S.FlagAtualizado = 0");
                sqlComando.AppendLine("  and S.CodPlataforma = @Plataforma");
                sqlComando.AppendLine("  and E.Codigo is not null");
                // Accepts two prefixes: for example, 'F0002' and 'T0003' both pass, while 'C0001'
                // does not.
                sqlComando.AppendLine("  and Substring(S.CodEntidade, 1, 1) in ('F', 'T')");
                sqlComando.AppendLine("  and E.RazaoSocial <> ''");

                parametros.Add("@Plataforma", _configObdador.CodigoPlataforma);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var lista = await _dbConnection.QueryAsync<dynamic>(sqlComando.ToString(), parametros);

                return await Task.FromResult(GetLayoutEntidade(lista));
            }
            catch (Exception ex)
            {
                var log = new LogIntegracao
                {
                    Operacao = 0,
                    Observacoes = "Erro ao obter Lista de Entidades: " + ex.Message,
                    Chave = string.Empty,
                };

                RegistraLog(log);

                throw new Exception(log.Observacoes);
            }
        }

        /// <summary>
        /// Sets FlagAtualizado = 1 on every queue row for this entity and platform, up to the
        /// DataCriacao that was read. For example, with rows at 10:00 and 10:05 and an entity read
        /// at 10:00, only the 10:00 row is flagged. If entidade.DataCriacao is null, the &lt;= test
        /// is never true, so only rows with a null DataCriacao are flagged.
        /// </summary>
        public void AtualizarSincEntidade(Entidade entidade)
        {
            try
            {
                var sqlComando = new StringBuilder();
                var parametros = new Dictionary<string, dynamic>();

                sqlComando.AppendLine("Update SincEntidade Set FlagAtualizado = 1 ");
                sqlComando.AppendLine("Where CodEntidade = @Entidade ");
                sqlComando.AppendLine("  and CodPlataforma = @Plataforma");
                // Queue rows created after the one that was read stay pending for the next run.
                sqlComando.AppendLine("  and (DataCriacao <= @DataCriacao or DataCriacao is null)");

                parametros.Add("@Entidade", entidade.Codigo);
                parametros.Add("@Plataforma", _configObdador.CodigoPlataforma);
                parametros.Add("@DataCriacao", entidade.DataCriacao);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                // The affected-row count is ignored. Any exception is swallowed without a log
                // entry, so rows that were not updated are returned again by the next pending
                // query.
                _dbConnection.Execute(sqlComando.ToString(), parametros);
            }
            catch { }
        }

        /// <summary>
        /// Looks up Entidades directly, without the queue, and returns the first matching row with
        /// columns aliased to the *Transp names, or null on failure.
        /// </summary>
        public dynamic GetTransportadora(string codEntidade)
        {
            var sqlComando = new StringBuilder();
            var parametros = new Dictionary<string, dynamic>();

            dynamic retorno;

            try
            {
                sqlComando.AppendLine("Select E.RazaoSocial as NomeTransp, E.Endereco as EnderecoTransp,");
                sqlComando.AppendLine("       C.DDD as DDDTransp, E.Telefone1 as TelefoneTransp,");
                sqlComando.AppendLine("       C.Nome as CidadeTransp, C.CodEstado as EstadoTransp");
                sqlComando.AppendLine("from Entidades E ");
                sqlComando.AppendLine("left join Cidades C on C.Codigo = E.CodCidade ");
                sqlComando.AppendLine("where E.Codigo = @CodEntidade");

                parametros.Add("@CodEntidade", codEntidade);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                // With buffered: true the rows are materialised into a list, so the indexer on the
                // next line works through dynamic dispatch.
                retorno = _dbConnection.Query<dynamic>(sqlComando.ToString(), parametros, buffered: true);
                // The ?. guards only against a null result. When no entity matches, indexing the
                // empty list throws. The catch below then logs the error and returns null, so an
                // unknown code both writes a log and yields null.
                retorno = retorno?[0];
            }
            catch (Exception e)
            {
                var log = new LogIntegracao
                {
                    Operacao = 0,
                    Observacoes = "Erro ao obter dados da Entidade " + codEntidade + ": " + e.Message,
                    Chave = codEntidade,
                };

                RegistraLog(log);

                retorno = null;
            }

            return retorno;
        }

        #region Metodos Privados

        /// <summary>
        /// Converts the row's columns through DynamicUtil helpers into Entidade properties.
        /// NumeroEndereco maps to Numero, and CodIBGE maps to CodIbge. A null row gives null, which
        /// the list overload skips.
        /// </summary>
        private Entidade GetLayoutEntidade(dynamic dynEntidade)
        {
            if (dynEntidade == null)
                return null;

            Entidade entidade = new Entidade
            {
                Codigo = DynamicUtil.ToString(dynEntidade.Codigo),
                RazaoSocial = DynamicUtil.ToString(dynEntidade.RazaoSocial),
                TipoPessoa = DynamicUtil.ToString(dynEntidade.TipoPessoa),
                NumCnpj = DynamicUtil.ToLong(dynEntidade.NumCnpj),
                NumInscricao = DynamicUtil.ToString(dynEntidade.NumInscricao),
                Telefone1 = DynamicUtil.ToString(dynEntidade.Telefone1),
                Telefone2 = DynamicUtil.ToString(dynEntidade.Telefone2),
                Contato = DynamicUtil.ToString(dynEntidade.Contato),
                Email = DynamicUtil.ToString(dynEntidade.Email),
                Endereco = DynamicUtil.ToString(dynEntidade.Endereco),
                Numero = DynamicUtil.ToString(dynEntidade.NumeroEndereco),
                Bairro = DynamicUtil.ToString(dynEntidade.Bairro),
                Complemento = DynamicUtil.ToString(dynEntidade.Complemento),
                Cep = DynamicUtil.ToInt(dynEntidade.Cep),
                CodIbge = DynamicUtil.ToInt(dynEntidade.CodIBGE),
                // Kept as read, milliseconds included, because AtualizarSincEntidade compares it
                // with the queue row's DataCriacao.
                DataCriacao = (DateTime?)dynEntidade.DataCriacao,
            };

            return entidade;
        }

        /// <summary>
        /// Completes the log with the local time, the fixed table name "Entidades" and the platform
        /// code before saving it.
        /// </summary>
        private void RegistraLog(LogIntegracao log)
        {
            log.DataLog = DateTime.Now;
            log.Tabela = "Entidades";
            log.CodPlataforma = _configObdador.CodigoPlataforma;

            try
            {
                // Failures while saving are swallowed, so a logging error never replaces the
                // exception the caller is about to throw or the null it is about to return.
                _logIntegracaoRepository.Salvar(log);
            }
            catch {}
        }

        /// <summary>
        /// Maps each row with the single-row overload and keeps only non-null results; the result
        /// is an empty list when there are no rows.
        /// </summary>
        private List<Entidade> GetLayoutEntidade(IEnumerable<dynamic> lista)
        {
            var listaRetorno = new List<Entidade>();

            foreach (var dynEntidade in lista)
            {
                var registro = GetLayoutEntidade(dynEntidade);

                if (registro != null)
                    listaRetorno.Add(registro);
            }

            return listaRetorno;
        }

        #endregion
    }
}
