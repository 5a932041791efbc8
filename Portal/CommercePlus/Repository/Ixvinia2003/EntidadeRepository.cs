/*
 * Reads and writes client records and cities, and looks up the activation row, by running
 * hand-written SQL through Dapper on the connection injected for the scope. Every public method
 * opens that connection if it is closed and leaves it open for the next call. Each one wraps any
 * failure in a new Exception whose text names the operation and the input. Dynamic rows are mapped
 * in two branches on TipoBancoDados, because Firebird returns column names in upper case. New
 * codes for Entidades and Cidades are the table's highest code plus one; GetProximoCodigo only
 * reports that number, and IncluirEntidade stores whatever Codigo the caller set on the entity.
 */
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Portal.CommercePlus.Models.IXVINIA2003;
using System.Data;
using System.Text;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    /// <summary>
    /// Clientes (Entidades) e cidades (Cidades) usados na importação dos pedidos do site.
    /// </summary>
    public class EntidadeRepository : IEntidadeRepository
    {
        /// <summary>
        /// Shared with the scope's other repositories; this class opens it on demand but never
        /// closes or disposes it.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        /// <summary>
        /// Supplies the database type that selects column-name casing when mapping rows, and the
        /// company id used by BuscarAtivacao.
        /// </summary>
        private readonly IConfigCommercePlus _configCommercePlus;

        public EntidadeRepository(IDbConnection dbConnection, IConfigCommercePlus configCommercePlus)
        {
            _dbConnection = dbConnection;
            _configCommercePlus = configCommercePlus;
        }

        /// <summary>
        /// Procura o cliente pelo CPF/CNPJ sem separadores e pela UF da cidade do seu endereço. Devolve null quando não acha.
        /// </summary>
        public Entidade GetLayoutEntidadePorCnpj(string numCnpj, string uf)
        {
            try
            {
                var query = new StringBuilder();
                var parametros = new Dictionary<string, object>();

                query.AppendLine("Select E.Codigo, E.CodListaPreco, E.CodListaPrecoPromocional, E.TipoPessoa,");
                query.AppendLine("       E.RazaoSocial, E.NumCnpj, E.NumInscricao, E.Endereco, E.NumeroEndereco,");
                query.AppendLine("       E.Complemento, E.Bairro, E.Cep, E.CodCidade, E.DataNascimento,");
                query.AppendLine("       E.Telefone1, E.Telefone2, E.Email, E.EnderecoCob, E.NumeroEnderecoCob,");
                query.AppendLine("       E.ComplementoCob, E.BairroCob, E.CodCidadeCob, E.EnderecoEntrega,");
                query.AppendLine("       E.NumeroEnderecoEntrega, E.ComplementoEntrega, E.BairroEntrega, E.CodCidadeEntrega");
                query.AppendLine("from Entidades E");
                query.AppendLine("left join Cidades C on C.Codigo = E.CodCidade");
                // The UF test sits on the joined Cidades row, so a client whose CodCidade matches
                // no city is filtered out despite the left join. Only the main address city
                // counts, not the billing or delivery one.
                query.AppendLine("where E.NumCnpj = @NumCnpj");
                query.AppendLine("  and C.CodEstado = @UF");

                // NumCnpj is compared as a number, so the text must be digits only.
                // "12.345.678/0001-90" throws FormatException, reported by the catch below.
                // Leading zeros vanish, so "01234567890" becomes 1234567890, the same form
                // ObterParametros stores.
                parametros.Add("@NumCnpj", Convert.ToInt64(numCnpj));
                parametros.Add("@UF", uf);

                // Opened only when Closed, so a connection left open by an earlier call in the
                // same scope is reused as it is.
                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // buffered: true makes Dapper return a filled List, which is what lets the dynamic
                // Count and [0] below bind at runtime.
                dynamic entidades = _dbConnection.Query<dynamic>(query.ToString(), parametros, null, true);

                // Nothing here limits the match to one client. If several rows share the document
                // in the UF, the first is taken, and with no ORDER BY which one comes first is not
                // fixed.
                if (entidades == null || entidades?.Count == 0)
                {
                    return null;
                }

                return ObterEntidade(entidades[0]);
            }
            catch (Exception erro)
            {
                // Only the inner message survives; the original exception and its stack trace are
                // dropped.
                throw new Exception($"Erro ao obter Entidade pelo CPF/CNPJ {numCnpj}: {erro.Message}");
            }
        }

        /// <summary>
        /// Próximo código livre de Entidades.
        /// </summary>
        public int? GetProximoCodigo()
        {
            try
            {
                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // Coalesce makes an empty table give 1; with codes 1, 2 and 7 the result is 8, so
                // gaps are never reused.
                return _dbConnection.Query<int?>("Select Coalesce(Max(Codigo), 0) + 1 as Codigo from Entidades").FirstOrDefault();
            }
            catch (Exception erro)
            {
                throw new Exception("Erro ao obter próximo código de Entidade: " + erro.Message);
            }
        }

        /// <summary>
        /// Inserts a row with every column taken from the entity, Codigo included, so the caller
        /// supplies the code, for example from GetProximoCodigo.
        /// </summary>
        public void IncluirEntidade(Entidade entidade)
        {
            try
            {
                var query = new StringBuilder();

                query.AppendLine("Insert into Entidades(Codigo, CodListaPreco, CodListaPrecoPromocional, TipoPessoa,");
                query.AppendLine("                      RazaoSocial, NumCnpj, NumInscricao, Endereco, NumeroEndereco,");
                query.AppendLine("                      Complemento, Bairro, Cep, CodCidade, DataNascimento,");
                query.AppendLine("                      Telefone1, Telefone2, Email, EnderecoCob, NumeroEnderecoCob,");
                query.AppendLine("                      ComplementoCob, BairroCob, CodCidadeCob, EnderecoEntrega,");
                query.AppendLine("                      NumeroEnderecoEntrega, ComplementoEntrega, BairroEntrega, CodCidadeEntrega)");
                query.AppendLine("              values(@Codigo, @CodListaPreco, @CodListaPrecoPromocional, @TipoPessoa,");
                query.AppendLine("                      @RazaoSocial, @NumCnpj, @NumInscricao, @Endereco, @NumeroEndereco,");
                query.AppendLine("                      @Complemento, @Bairro, @Cep, @CodCidade, @DataNascimento,");
                query.AppendLine("                      @Telefone1, @Telefone2, @Email, @EnderecoCob, @NumeroEnderecoCob,");
                query.AppendLine("                      @ComplementoCob, @BairroCob, @CodCidadeCob, @EnderecoEntrega,");
                query.AppendLine("                      @NumeroEnderecoEntrega, @ComplementoEntrega, @BairroEntrega, @CodCidadeEntrega)");

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // Parameter names come from ObterParametros, which AlterarEntidade also uses, so a
                // column added to either statement needs its entry there too. The affected-row
                // count is ignored.
                _dbConnection.Execute(query.ToString(), ObterParametros(entidade));
            }
            catch (Exception erro)
            {
                throw new Exception($"Erro ao incluir Entidade {entidade.Codigo}: {erro.Message}");
            }
        }

        /// <summary>
        /// Overwrites every column of the row with the given Codigo, so entity properties left null
        /// or at their default replace what was stored.
        /// </summary>
        public void AlterarEntidade(Entidade entidade)
        {
            try
            {
                var query = new StringBuilder();

                query.AppendLine("Update Entidades Set CodListaPreco = @CodListaPreco, CodListaPrecoPromocional = @CodListaPrecoPromocional,");
                query.AppendLine("       TipoPessoa = @TipoPessoa, RazaoSocial = @RazaoSocial, NumCnpj = @NumCnpj,");
                query.AppendLine("       NumInscricao = @NumInscricao, Endereco = @Endereco, NumeroEndereco = @NumeroEndereco,");
                query.AppendLine("       Complemento = @Complemento, Bairro = @Bairro, Cep = @Cep, CodCidade = @CodCidade,");
                query.AppendLine("       DataNascimento = @DataNascimento, Telefone1 = @Telefone1, Telefone2 = @Telefone2,");
                query.AppendLine("       Email = @Email, EnderecoCob = @EnderecoCob, NumeroEnderecoCob = @NumeroEnderecoCob,");
                query.AppendLine("       ComplementoCob = @ComplementoCob, BairroCob = @BairroCob, CodCidadeCob = @CodCidadeCob,");
                query.AppendLine("       EnderecoEntrega = @EnderecoEntrega, NumeroEnderecoEntrega = @NumeroEnderecoEntrega,");
                query.AppendLine("       ComplementoEntrega = @ComplementoEntrega, BairroEntrega = @BairroEntrega,");
                query.AppendLine("       CodCidadeEntrega = @CodCidadeEntrega");
                query.AppendLine("where Codigo = @Codigo");

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // A Codigo with no row updates zero rows and raises no error, since the count
                // Execute returns is not checked.
                _dbConnection.Execute(query.ToString(), ObterParametros(entidade));
            }
            catch (Exception erro)
            {
                throw new Exception($"Erro ao alterar Entidade {entidade.Codigo}: {erro.Message}");
            }
        }

        /// <summary>
        /// Procura o município da tabela do IBGE pelo nome (em maiúsculas, sem acentos) e pela UF. Devolve null quando não acha.
        /// </summary>
        public IBGECidade GetLayoutIbgeCidadePorNome(string nomeCidade, string uf)
        {
            try
            {
                var query = new StringBuilder();
                var parametros = new Dictionary<string, object>();

                query.AppendLine("Select CodigoIBGE, UFMunicipio, NomeMunicipio");
                query.AppendLine("from ViewIBGECidade");
                // Upper is applied only to the column, so the caller must pass the name already in
                // capitals: "Curitiba" would not match a stored "curitiba" or "CURITIBA", while
                // "CURITIBA" matches both.
                query.AppendLine("where Upper(NomeMunicipio) = @Nome");
                query.AppendLine("  and UFMunicipio = @UF");

                parametros.Add("@Nome", nomeCidade);
                parametros.Add("@UF", uf);

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // FirstOrDefault gives null when nothing matches. If several municipalities share
                // the name in the UF, the first one returned is used.
                var cidade = _dbConnection.Query<dynamic>(query.ToString(), parametros).FirstOrDefault();

                if (cidade == null)
                    return null;

                // Dapper's dynamic row exposes columns under the names the database returns, hence
                // the upper-case members for Firebird and the select's spelling otherwise.
                if (_configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird)
                {
                    return new IBGECidade
                    {
                        CodigoIBGE = DynamicUtil.ToInt(cidade.CODIGOIBGE, true),
                        UFMunicipio = DynamicUtil.ToString(cidade.UFMUNICIPIO, true),
                        NomeMunicipio = DynamicUtil.ToString(cidade.NOMEMUNICIPIO, true)
                    };
                }

                return new IBGECidade
                {
                    CodigoIBGE = DynamicUtil.ToInt(cidade.CodigoIBGE, true),
                    UFMunicipio = DynamicUtil.ToString(cidade.UFMunicipio, true),
                    NomeMunicipio = DynamicUtil.ToString(cidade.NomeMunicipio, true)
                };
            }
            catch (Exception erro)
            {
                throw new Exception($"Erro ao obter município IBGE {nomeCidade}/{uf}: {erro.Message}");
            }
        }

        /// <summary>
        /// Procura a cidade do sistema pelo código IBGE e pela UF. Devolve null quando não acha.
        /// </summary>
        public Cidade GetLayoutCidadePorIbge(string codigoIbge, string uf)
        {
            try
            {
                var query = new StringBuilder();
                var parametros = new Dictionary<string, object>();

                query.AppendLine("Select Codigo from Cidades");
                query.AppendLine("where CodIBGE = @CodIBGE");
                query.AppendLine("  and CodEstado = @UF");

                // CodIBGE is compared as an integer, so "4106902" becomes 4106902. A non-numeric
                // or empty code throws FormatException, which the catch reports as a Cidade lookup
                // error.
                parametros.Add("@CodIBGE", Convert.ToInt32(codigoIbge));
                parametros.Add("@UF", uf);

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // Query<int?> lets FirstOrDefault yield null when there is no row, and the next
                // line turns that into a null Cidade. Only Codigo is filled when a city is found.
                var codigo = _dbConnection.Query<int?>(query.ToString(), parametros).FirstOrDefault();

                return codigo.HasValue ? new Cidade { Codigo = codigo.Value } : null;
            }
            catch (Exception erro)
            {
                throw new Exception($"Erro ao obter Cidade pelo código IBGE {codigoIbge}: {erro.Message}");
            }
        }

        /// <summary>
        /// Cadastra a cidade com o próximo código livre de Cidades e devolve esse código.
        /// </summary>
        public Cidade CriarCidade(string nomeCidade, string uf, string codigoIbge)
        {
            try
            {
                var query = new StringBuilder();
                var parametros = new Dictionary<string, object>();

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // The new code is the highest existing one plus one, e.g. 120 gives 121, or 1 on
                // an empty table; it is read here and inserted a few lines later in the same call.
                var codigo = _dbConnection.Query<int>("Select Coalesce(Max(Codigo), 0) + 1 as Codigo from Cidades").FirstOrDefault();

                query.AppendLine("Insert into Cidades(Codigo, Nome, CodEstado, CodIBGE)");
                query.AppendLine("           values(@Codigo, @Nome, @UF, @CodIBGE)");

                parametros.Add("@Codigo", codigo);
                parametros.Add("@Nome", nomeCidade);
                parametros.Add("@UF", uf);
                // Convert.ToInt32 runs while the parameters are built, before Execute, so a
                // non-numeric IBGE code fails without inserting anything.
                parametros.Add("@CodIBGE", Convert.ToInt32(codigoIbge));

                _dbConnection.Execute(query.ToString(), parametros);

                // Only Codigo is filled; the name, UF and IBGE code stay with the caller.
                return new Cidade { Codigo = codigo };
            }
            catch (Exception erro)
            {
                throw new Exception($"Erro ao cadastrar Cidade {nomeCidade}/{uf}: {erro.Message}");
            }
        }

        /// <summary>
        /// Registro de ativação do sistema para a empresa configurada, ou null quando não há.
        /// </summary>
        public async Task<dynamic> BuscarAtivacao()
        {
            try
            {
                // IdEmpresa comes from configuration and is 0 when that setting is absent or not a
                // number.
                var parametros = new Dictionary<string, object>
                {
                    { "@Empresa", _configCommercePlus.IdEmpresa }
                };

                // The open is synchronous even though the query below is awaited.
                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // Select * yields the row as a dynamic whose member names follow the database's
                // casing, upper case on Firebird, and callers must read them that way.
                var ativacao = await _dbConnection.QueryAsync<dynamic>("Select * from Ativacao where Empresa = @Empresa", parametros);

                // First row or null; if one company has several rows, the rest are ignored.
                return ativacao.FirstOrDefault();
            }
            catch (Exception erro)
            {
                throw new Exception("Erro ao obter Ativação: " + erro.Message);
            }
        }

        /// <summary>
        /// Builds the named parameters for both the insert and the update; the keys match the @
        /// names in both statements. Some entity properties feed differently named columns, e.g.
        /// Logradouro goes to Endereco and ComplementoCobranca to ComplementoCob.
        /// </summary>
        private Dictionary<string, object> ObterParametros(Entidade entidade)
        {
            // TipoPessoa, a char, is sent as a one-character string, which ObterEntidade turns
            // back into its first character. NumCnpj is converted to a number as in
            // GetLayoutEntidadePorCnpj, so a document with separators throws FormatException and a
            // null one becomes 0.
            return new Dictionary<string, object>
            {
                { "@Codigo", entidade.Codigo },
                { "@CodListaPreco", entidade.CodListaPreco },
                { "@CodListaPrecoPromocional", entidade.CodListaPrecoPromocional },
                { "@TipoPessoa", entidade.TipoPessoa.ToString() },
                { "@RazaoSocial", entidade.RazaoSocial },
                { "@NumCnpj", Convert.ToInt64(entidade.NumCnpj) },
                { "@NumInscricao", entidade.NumInscricao },
                { "@Endereco", entidade.Logradouro },
                { "@NumeroEndereco", entidade.NumeroEndereco },
                { "@Complemento", entidade.Complemento },
                { "@Bairro", entidade.Bairro },
                { "@Cep", entidade.Cep },
                { "@CodCidade", entidade.CodCidade },
                { "@DataNascimento", entidade.DataNascimento },
                { "@Telefone1", entidade.Telefone1 },
                { "@Telefone2", entidade.Telefone2 },
                { "@Email", entidade.Email },
                { "@EnderecoCob", entidade.LogradouroCob },
                { "@NumeroEnderecoCob", entidade.NumeroEnderecoCob },
                { "@ComplementoCob", entidade.ComplementoCobranca },
                { "@BairroCob", entidade.BairroCob },
                { "@CodCidadeCob", entidade.CodCidadeCob },
                { "@EnderecoEntrega", entidade.LogradouroEntrega },
                { "@NumeroEnderecoEntrega", entidade.NumeroEnderecoEntrega },
                { "@ComplementoEntrega", entidade.ComplementoEntrega },
                { "@BairroEntrega", entidade.BairroEntrega },
                { "@CodCidadeEntrega", entidade.CodCidadeEntrega }
            };
        }

        /// <summary>
        /// Firebird devolve os nomes das colunas em maiúsculas; os demais bancos, como estão no select.
        /// </summary>
        private Entidade ObterEntidade(dynamic dynEntidade)
        {
            // A null row gives a null Entidade rather than an exception.
            if (dynEntidade == null)
                return null;

            var entidade = new Entidade();
            // Read as text in either branch and reduced to one char after them.
            string tipoPessoa;

            if (_configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird)
            {
                entidade.Codigo = DynamicUtil.ToInt(dynEntidade.CODIGO, true);
                entidade.CodListaPreco = DynamicUtil.ToInt(dynEntidade.CODLISTAPRECO, true);
                entidade.CodListaPrecoPromocional = DynamicUtil.ToInt(dynEntidade.CODLISTAPRECOPROMOCIONAL, true);
                tipoPessoa = DynamicUtil.ToString(dynEntidade.TIPOPESSOA, true);
                entidade.RazaoSocial = DynamicUtil.ToString(dynEntidade.RAZAOSOCIAL, true);
                entidade.NumCnpj = DynamicUtil.ToString(dynEntidade.NUMCNPJ, true);
                entidade.NumInscricao = DynamicUtil.ToString(dynEntidade.NUMINSCRICAO, true);
                // Column Endereco fills Logradouro, and the Cob and Entrega address columns map
                // the same way, the reverse of ObterParametros.
                entidade.Logradouro = DynamicUtil.ToString(dynEntidade.ENDERECO, true);
                entidade.NumeroEndereco = DynamicUtil.ToString(dynEntidade.NUMEROENDERECO, true);
                entidade.Complemento = DynamicUtil.ToString(dynEntidade.COMPLEMENTO, true);
                entidade.Bairro = DynamicUtil.ToString(dynEntidade.BAIRRO, true);
                entidade.Cep = DynamicUtil.ToString(dynEntidade.CEP, true);
                entidade.CodCidade = DynamicUtil.ToInt(dynEntidade.CODCIDADE, true);
                // DataNascimento is the only field converted without the second argument that the
                // other conversions pass.
                entidade.DataNascimento = DynamicUtil.ToDateTime(dynEntidade.DATANASCIMENTO);
                entidade.Telefone1 = DynamicUtil.ToString(dynEntidade.TELEFONE1, true);
                entidade.Telefone2 = DynamicUtil.ToString(dynEntidade.TELEFONE2, true);
                entidade.Email = DynamicUtil.ToString(dynEntidade.EMAIL, true);
                entidade.LogradouroCob = DynamicUtil.ToString(dynEntidade.ENDERECOCOB, true);
                entidade.NumeroEnderecoCob = DynamicUtil.ToString(dynEntidade.NUMEROENDERECOCOB, true);
                entidade.ComplementoCobranca = DynamicUtil.ToString(dynEntidade.COMPLEMENTOCOB, true);
                entidade.BairroCob = DynamicUtil.ToString(dynEntidade.BAIRROCOB, true);
                entidade.CodCidadeCob = DynamicUtil.ToInt(dynEntidade.CODCIDADECOB, true);
                entidade.LogradouroEntrega = DynamicUtil.ToString(dynEntidade.ENDERECOENTREGA, true);
                entidade.NumeroEnderecoEntrega = DynamicUtil.ToString(dynEntidade.NUMEROENDERECOENTREGA, true);
                entidade.ComplementoEntrega = DynamicUtil.ToString(dynEntidade.COMPLEMENTOENTREGA, true);
                entidade.BairroEntrega = DynamicUtil.ToString(dynEntidade.BAIRROENTREGA, true);
                entidade.CodCidadeEntrega = DynamicUtil.ToInt(dynEntidade.CODCIDADEENTREGA, true);
            }
            else
            {
                // Same mapping as the Firebird branch, with member names spelled as in the select;
                // a column added to the query needs a line in both branches.
                entidade.Codigo = DynamicUtil.ToInt(dynEntidade.Codigo, true);
                entidade.CodListaPreco = DynamicUtil.ToInt(dynEntidade.CodListaPreco, true);
                entidade.CodListaPrecoPromocional = DynamicUtil.ToInt(dynEntidade.CodListaPrecoPromocional, true);
                tipoPessoa = DynamicUtil.ToString(dynEntidade.TipoPessoa, true);
                entidade.RazaoSocial = DynamicUtil.ToString(dynEntidade.RazaoSocial, true);
                entidade.NumCnpj = DynamicUtil.ToString(dynEntidade.NumCnpj, true);
                entidade.NumInscricao = DynamicUtil.ToString(dynEntidade.NumInscricao, true);
                entidade.Logradouro = DynamicUtil.ToString(dynEntidade.Endereco, true);
                entidade.NumeroEndereco = DynamicUtil.ToString(dynEntidade.NumeroEndereco, true);
                entidade.Complemento = DynamicUtil.ToString(dynEntidade.Complemento, true);
                entidade.Bairro = DynamicUtil.ToString(dynEntidade.Bairro, true);
                entidade.Cep = DynamicUtil.ToString(dynEntidade.Cep, true);
                entidade.CodCidade = DynamicUtil.ToInt(dynEntidade.CodCidade, true);
                entidade.DataNascimento = DynamicUtil.ToDateTime(dynEntidade.DataNascimento);
                entidade.Telefone1 = DynamicUtil.ToString(dynEntidade.Telefone1, true);
                entidade.Telefone2 = DynamicUtil.ToString(dynEntidade.Telefone2, true);
                entidade.Email = DynamicUtil.ToString(dynEntidade.Email, true);
                entidade.LogradouroCob = DynamicUtil.ToString(dynEntidade.EnderecoCob, true);
                entidade.NumeroEnderecoCob = DynamicUtil.ToString(dynEntidade.NumeroEnderecoCob, true);
                entidade.ComplementoCobranca = DynamicUtil.ToString(dynEntidade.ComplementoCob, true);
                entidade.BairroCob = DynamicUtil.ToString(dynEntidade.BairroCob, true);
                entidade.CodCidadeCob = DynamicUtil.ToInt(dynEntidade.CodCidadeCob, true);
                entidade.LogradouroEntrega = DynamicUtil.ToString(dynEntidade.EnderecoEntrega, true);
                entidade.NumeroEnderecoEntrega = DynamicUtil.ToString(dynEntidade.NumeroEnderecoEntrega, true);
                entidade.ComplementoEntrega = DynamicUtil.ToString(dynEntidade.ComplementoEntrega, true);
                entidade.BairroEntrega = DynamicUtil.ToString(dynEntidade.BairroEntrega, true);
                entidade.CodCidadeEntrega = DynamicUtil.ToInt(dynEntidade.CodCidadeEntrega, true);
            }

            // Keeps only the first character, e.g. "J" gives 'J' and "AB" gives 'A'. Null or empty
            // becomes a space, which ObterParametros would write back as " ".
            entidade.TipoPessoa = string.IsNullOrEmpty(tipoPessoa) ? ' ' : tipoPessoa[0];

            return entidade;
        }
    }
}
