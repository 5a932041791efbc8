/*
 * Pushes pending customers and suppliers from the repository to an external HTTP service, one
 * record at a time. Each sync method loads its pending list and builds a JSON body for each record
 * with MontarJsonEntidade. It posts that body with the configured key, counts the records the
 * service reports as valid, and writes rejections to the integration log through RegistrarLog.
 * After each post the record is marked as synchronized in the repository. Both methods report
 * counts and a message in a ResultIntegracaoObdador instead of throwing, and the supplier run also
 * stops at the first unauthorized reply.
 */
using Portal.Obdador.Models.IXVINIA2003;
using Portal.Obdador.Repository.IXVINIA2003;
using IntegracaoB2B.Common.Helpers;
using Newtonsoft.Json;
using IntegracaoB2B.Common.Models.PortalObdador;

namespace Portal.Obdador.Services
{
    /// <summary>
    /// The base URL, the per-flow keys, the company id and the platform code all come from
    /// _configObdador, and the class keeps no other state between calls.
    /// </summary>
    public class EntidadeService : IEntidadeService
    {
        private readonly IConfigObdador _configObdador;
        private readonly IEntidadeRepository _entidadeRepository;
        private readonly ILogIntegracaoRepository _logIntegracaoRepository;
        private readonly IUtilService _utilService;

        public EntidadeService(
            IConfigObdador configObdador,
            IEntidadeRepository entidadeRepository,
            ILogIntegracaoRepository logIntegracaoRepository,
            IUtilService utilService
            )
        {
            _configObdador = configObdador;
            _entidadeRepository = entidadeRepository;
            _logIntegracaoRepository = logIntegracaoRepository;
            _utilService = utilService;
        }
        /// <summary>
        /// Sends every pending customer to the solicitantes/save endpoint with ClientKey. The run
        /// succeeds only if every record comes back valid: with 3 pending and 2 valid, Sucesso is
        /// false and the message ends with "Atualizados: 2 atualizados de 3 a atualizar".
        /// </summary>
        public async Task<ResultIntegracaoObdador> SincronizarClientes()
        {
            var ret = new ResultIntegracaoObdador
            {
                ExisteProximaPagina = false,
                MensagemRetorno = string.Empty,
                TotalAtualizados = 0,
                QuantidadeRegistros = 0,
            };

            try
            {
                // The pending list is read by blocking on Result, and a null or empty list ends
                // the run as a success with zero counts.
                var listaEntidades = _entidadeRepository.GetClientesPendentes().Result;
                if (listaEntidades == null || listaEntidades.Count == 0)
                {
                    ret.Sucesso = true;
                    ret.MensagemRetorno = "Nenhum Cliente a ser processado";
                    return ret;
                }
                ret.QuantidadeRegistros = listaEntidades.Count;

                // Reaching this line means there is at least one record, so the flag is true for
                // every non-empty run.
                ret.ExisteProximaPagina = listaEntidades.Count > 0;

                string pUrl = string.Format("{0}/solicitantes/save", _configObdador.UrlApiObdador);

                foreach (var entidade in listaEntidades)
                {
                    var json = MontarJsonEntidade(entidade);
                    dynamic response = await _utilService.PostAsync(pUrl, json, _configObdador.ClientKey);

                    // The reply is turned into text and parsed into an ExpandoObject so its fields
                    // can be read dynamically. If valid or mensagem is absent, the dynamic access
                    // throws, and the outer catch ends the whole run with the counts reached so
                    // far.
                    dynamic result = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(Convert.ToString(response));
                    if (result != null)
                    {
                        if (result.valid)
                        {
                            ret.TotalAtualizados++;
                        }
                        else
                        {
                            LogIntegracao log = new()
                            {
                                Operacao = 2, //1 - Inclusão; 2 - Alteração; 3 - Exclusão
                                Observacoes = (string)result.mensagem,
                                Chave = entidade.Codigo,
                            };
                            RegistrarLog(log);
                        }
                    }
                    // Runs after every post that returned, whether the record was valid, rejected
                    // or unparsable, so the record leaves the pending list in each of these cases.
                    _entidadeRepository.AtualizarSincEntidade(entidade);
                }

                if (ret.TotalAtualizados == listaEntidades.Count)
                {
                    ret.Sucesso = true;
                    ret.MensagemRetorno = "Entidades processadas com suceso!";
                }
                else
                {
                    ret.Sucesso = false;
                    ret.MensagemRetorno = "Entidades processadas com erro:" + $"Atualizados: {ret.TotalAtualizados} atualizados" + $" de {listaEntidades.Count} a atualizar";
                }
                return ret;
            }
            catch (Exception ex)
            {
                // Sucesso is not assigned on this path, and TotalAtualizados and
                // QuantidadeRegistros keep whatever values they had reached before the exception.
                ret.MensagemRetorno = "Erro ao Sincronizar Entidades: " + ex.Message;
                return ret;
            }
        }

        /// <summary>
        /// Follows the same flow as the customer sync, against fornecedor/save with ProviderKey,
        /// except that an unauthorized reply ends the loop and clears ExisteProximaPagina.
        /// </summary>
        public async Task<ResultIntegracaoObdador> SincronizarFornecedores()
        {
            var ret = new ResultIntegracaoObdador
            {
                ExisteProximaPagina = false,
                MensagemRetorno = string.Empty,
                TotalAtualizados = 0,
                QuantidadeRegistros = 0,
            };

            try
            {
                var listaEntidades = _entidadeRepository.GetFornecedoresPendentes().Result;
                if (listaEntidades == null || listaEntidades.Count == 0)
                {
                    ret.Sucesso = true;
                    ret.MensagemRetorno = "Nenhum Fornecedor a ser processado";
                    return ret;
                }
                ret.QuantidadeRegistros = listaEntidades.Count;

                ret.ExisteProximaPagina = true;

                string pUrl = string.Format("{0}/fornecedor/save", _configObdador.UrlApiObdador);

                foreach (var entidade in listaEntidades)
                {
                    var json = MontarJsonEntidade(entidade);
                    dynamic response = await _utilService.PostAsync(pUrl, json, _configObdador.ProviderKey);

                    dynamic result = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(Convert.ToString(response));
                    if (result != null)
                    {
                        if (result.valid)
                        {
                            ret.TotalAtualizados++;
                        }
                        else
                        {
                            LogIntegracao log = new()
                            {
                                Operacao = 2, //1 - Inclusão; 2 - Alteração; 3 - Exclusão
                                Chave = entidade.Codigo,
                            };
                            // An unauthorized reply is logged with a note that the supplier run
                            // was interrupted, so the log explains why later suppliers were not
                            // sent.
                            if (result.mensagem.Equals("Acesso não autorizado"))
                            {
                                log.Observacoes = string.Format("{0}. Integração de Fornecedores interrompida!", result.mensagem);
                            }
                            else
                            {
                                log.Observacoes = (string)result.mensagem;
                            }
                            
                            RegistrarLog(log);
                        }
                    }
                    //se o resultado da chamada Post retornar não autorizado, interromper o envio!
                    // The refused supplier stays pending, so it is sent again on the next run.
                    if (result != null && result.mensagem.Equals("Acesso não autorizado"))
                    {
                        ret.ExisteProximaPagina = false;
                        break;
                    }

                    // Past the unauthorized stop, this runs whether the service accepted or
                    // rejected the record, so a rejection survives only in the integration log.
                    _entidadeRepository.AtualizarSincEntidade(entidade);
                }

                // Records left unsent after a break still count in the full list size used here,
                // so they count against this comparison.
                if (ret.TotalAtualizados == listaEntidades.Count)
                {
                    ret.Sucesso = true;
                    ret.MensagemRetorno = "Fornecedores processadas com suceso!";
                }
                else
                {
                    ret.Sucesso = false;
                    ret.MensagemRetorno = "Fornecedores processadas com erro:" + $"Atualizados: {ret.TotalAtualizados} atualizados" + $" de {listaEntidades.Count} a atualizar";
                }

                return ret;
            }
            catch (Exception ex)
            {
                ret.MensagemRetorno = "Erro ao Sincronizar Fornecedores: " + ex.Message;
                return ret;
            }
        }

        /// <summary>
        /// Builds the request body shared by both endpoints. Any TipoPessoa other than F or P,
        /// including null, is sent as a legal person (tipoPessoa 1) with a 14-digit cnpj, and F or
        /// P is sent as tipoPessoa 2 with an 11-digit cpf. Both numbers are left-padded with zeros
        /// from NumCnpj, so 1234 becomes 00000000001234 as a cnpj.
        /// </summary>
        private string MontarJsonEntidade(Entidade entidade)
        {
            dynamic data = new System.Dynamic.ExpandoObject();
            string _razaoSocial = Utils.RemoverCaracteresEspeciais(entidade.RazaoSocial?.Trim(), true);

            data.empresa = _configObdador.IdEmpresa.ToString();
            data.filial = "10";
            data.nome = _razaoSocial;
            if ((entidade.TipoPessoa != "F") && (entidade.TipoPessoa != "P"))
            {
                // razaoSocial is set only for legal persons and repeats the cleaned name.
                data.razaoSocial = data.nome;
                data.tipoPessoa = 1; //Jurídica
                data.cnpj = entidade.NumCnpj.ToString().PadLeft(14, '0'); ;
                data.ie = entidade.NumInscricao;
            }
            else
            {
                data.tipoPessoa = 2; //Física
                data.cpf = entidade.NumCnpj.ToString().PadLeft(11, '0'); ;
                data.rg = entidade.NumInscricao;
            }
            data.idErp = entidade.Codigo;
            // Phones and email are cut to fixed lengths: a 12-character Telefone1 such as
            // 119876543210 is sent as 1198765432, and null values pass through as null.
            data.celular = (entidade.Telefone2?.Length > 11 ? entidade.Telefone2.Substring(0, 11) : entidade.Telefone2);
            data.telefone = (entidade.Telefone1?.Length > 10 ? entidade.Telefone1.Substring(0, 10) : entidade.Telefone1);
            // contato is left out of the JSON when empty, because an ExpandoObject serializes only
            // the members that were assigned; ibge below is left out the same way unless the code
            // is positive.
            if (!string.IsNullOrEmpty(entidade.Contato))
            {
                data.contato = entidade.Contato?.Trim();
            }
            data.email = (entidade.Email?.Length > 80 ? entidade.Email.Substring(0, 80) : entidade.Email);
            data.endereco = Utils.RemoverCaracteresEspeciais(entidade.Endereco?.Trim(), true);
            data.numero = entidade.Numero?.Trim();
            data.bairro = Utils.RemoverCaracteresEspeciais(entidade.Bairro?.Trim(), true);
            data.cep = entidade.Cep;
            data.complemento = Utils.RemoverCaracteresEspeciais(entidade.Complemento?.Trim(), true);
            if (entidade.CodIbge > 0)
                data.ibge = entidade.CodIbge;
            data.status = 1;

            return JsonConvert.SerializeObject(data);
        }

        /// <summary>
        /// Fills in the timestamp, the table name and the platform code, then saves. A failure to
        /// save is swallowed, so logging cannot interrupt a sync loop.
        /// </summary>
        private void RegistrarLog(LogIntegracao log)
        {
            log.DataLog = DateTime.Now;
            log.Tabela = "Entidades";
            log.CodPlataforma = _configObdador.CodigoPlataforma;
            try
            {
                _logIntegracaoRepository.Salvar(log);
            }
            catch { }
        }
    }
}
