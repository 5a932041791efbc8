/*
 * Resolves a web order's customer to an Entidade. It picks the CPF or CNPJ by customer type and
 * strips separators. An empty document is logged under "Clientes" and gives null. Otherwise the
 * entity is looked up by document and address state, then returned as is, updated or created.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Portal.CommercePlus.Models.IXVINIA2003;
using Portal.CommercePlus.Repository;
using Portal.CommercePlus.Repository.Ixvinia2003;
using System;

namespace Portal.CommercePlus.Services
{
    public partial class PedidoService : IPedidoService
    {
        /// <summary>
        /// With fl_salvar false this is a lookup only and may return null when nothing matches.
        /// </summary>
        private Entidade ProcurarCliente(dynamic pedidoSite, bool fl_salvar = true)
        {
            LogIntegracaoCommercePlus log;
            #region -> clientes
            dynamic cliente = pedidoSite.cliente;
            string cpf_cnpj = "";
            {
                // Any tipo other than "PF", compared case-insensitively, is read as a legal entity
                // and uses cnpj.
                if (cliente.tipo.ToString().ToUpper().Equals("PF"))
                {
                    // verifica se é física
                    cpf_cnpj = Utils.RemoverSeparadores(cliente.cpf.ToString());
                }
                else
                {
                    // então verifica se é jurídica
                    cpf_cnpj = Utils.RemoverSeparadores(cliente.cnpj.ToString());
                }


                // The log shows the raw field, not the cleaned value, so separator-only input
                // stays visible. Callers must handle the null return.
                if (string.IsNullOrEmpty(cpf_cnpj))
                {
                    dynamic documento;
                    if (cliente.tipo.ToString().ToUpper().Equals("PF"))
                        documento = cliente.cpf;
                    else
                        documento = cliente.cnpj;

                    log = new LogIntegracaoCommercePlus()
                    {
                        Mensagem = $"Problemas ao obter CPF/CNPJ do cliente: No: {documento}",
                        IdRegistroCommercePlus = pedidoSite.idpedido,
                        IdRegistroIxvinia = string.Empty
                    };
                    RegistrarLog(log, "Clientes");
                    return null;
                }

            }

            // The lookup uses both the cleaned document and the customer's address uf.
            dynamic entidade = _entidadeRepository.GetLayoutEntidadePorCnpj(cpf_cnpj, cliente.endereco.uf.ToString());
            if (fl_salvar)
            {
                #endregion

                #region -> Atualizar ou incluir Cliente

                // Both branches receive the cleaned document, not the raw field.
                if (entidade != null)
                {
                    //Atualizar dados de cliente se tiver alterações
                    return ChecaAlteracoesEntidade(entidade, pedidoSite, cpf_cnpj);
                }
                else
                {
                    //cadastrar novo cliente
                    return CriarEntidadeIxvinia(pedidoSite, cpf_cnpj);
                }
            }
            else
            {

                // Returns the lookup result unchanged, with no update or creation.
                return entidade;
            }
            #endregion
        }
    }
}
