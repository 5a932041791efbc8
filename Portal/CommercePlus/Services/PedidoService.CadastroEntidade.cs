/*
 * Keeps customer records in the local entity repository in line with the customer data carried by
 * a commerce-site order. For an existing entity, a second entity is built from the order through
 * PreencherEntidade, the two are compared field by field, and site values are copied over; the
 * entity is saved only if something changed. For a new customer, the repository supplies the next
 * code and the entity is built and inserted. Both paths log failures through RegistrarLog under
 * "Clientes", tagged with the order's idpedido.
 */
using IntegracaoB2B.Common;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Portal.CommercePlus.Models.IXVINIA2003;
using Portal.CommercePlus.Repository.Ixvinia2003;
using System;

namespace Portal.CommercePlus.Services
{
    public partial class PedidoService : IPedidoService
    {
        /// <summary>
        /// Returns the same ent reference on every path, possibly changed in memory. Callers get
        /// those changes even when the save below fails.
        /// </summary>
        private Entidade ChecaAlteracoesEntidade(Entidade ent, dynamic pedidoSite, string numCnpj)
        {
            // Nothing is compared when the AtualizarDadosEntidade setting is off or the entity's
            // TipoPessoa is 'J'. In both cases ent comes back untouched.
            if (!_configCommercePlus.AtualizarDadosEntidade || ent?.TipoPessoa == 'J')
                return ent;

            // Builds the comparison entity with null for both extra arguments, so no new code is
            // assigned here. A null result means there is nothing to compare against.
            Entidade entidadeSite = PreencherEntidade(pedidoSite, numCnpj, null, null);

            if (entidadeSite == null)
                return ent;

            bool alteradoEnt = false;

            // An entity of type 'F' is always saved once it gets this far, even if no field below
            // differs.
            if (ent?.TipoPessoa == 'F')
                alteradoEnt = true;

            // The name is compared case-insensitively. It is replaced only when the local name is
            // already filled, so an empty local name stays empty here.
            if (!string.IsNullOrEmpty(ent.RazaoSocial) && !ent.RazaoSocial.ToUpper().Equals(entidadeSite.RazaoSocial.ToUpper()))
            {
                ent.RazaoSocial = entidadeSite.RazaoSocial;
                alteradoEnt = true;
            }

            // The document number uses plain inequality with no emptiness check. Whatever the site
            // value is replaces the local value whenever they differ.
            if (ent.NumCnpj != entidadeSite.NumCnpj)
            {
                ent.NumCnpj = entidadeSite.NumCnpj;
                alteradoEnt = true;
            }

            // This rule is shared by most text fields below: copy when the local value is empty
            // and the site has one, or when the site has a value that differs. An empty site value
            // never clears a local one. Here the comparison is exact.
            if ((string.IsNullOrEmpty(ent.NumInscricao) && !string.IsNullOrEmpty(entidadeSite.NumInscricao)) ||
                    (!string.IsNullOrEmpty(entidadeSite.NumInscricao) && !ent.NumInscricao.Equals(entidadeSite.NumInscricao)))
            {
                ent.NumInscricao = entidadeSite.NumInscricao;
                alteradoEnt = true;
            }

            // Street-type fields (address line, complement, district) compare through ToUpper. For
            // example, local "Rua A" against site "RUA A" counts as equal and is not rewritten.
            if ((string.IsNullOrEmpty(ent.Logradouro) && !string.IsNullOrEmpty(entidadeSite.Logradouro)) ||
                    !string.IsNullOrEmpty(entidadeSite.Logradouro) && !ent.Logradouro.ToUpper().Equals(entidadeSite.Logradouro.ToUpper()))
            {
                ent.Logradouro = entidadeSite.Logradouro;
                alteradoEnt = true;
            }

            if ((string.IsNullOrEmpty(ent.NumeroEndereco) && !string.IsNullOrEmpty(entidadeSite.NumeroEndereco)) ||
                    !string.IsNullOrEmpty(entidadeSite.NumeroEndereco) && !ent.NumeroEndereco.Equals(entidadeSite.NumeroEndereco))
            {
                ent.NumeroEndereco = entidadeSite.NumeroEndereco;
                alteradoEnt = true;
            }

            if ((string.IsNullOrEmpty(ent.Complemento) && !string.IsNullOrEmpty(entidadeSite.Complemento)) ||
                    !string.IsNullOrEmpty(entidadeSite.Complemento) && !ent.Complemento.ToUpper().Equals(entidadeSite.Complemento.ToUpper()))
            {
                ent.Complemento = entidadeSite.Complemento;
                alteradoEnt = true;
            }

            if ((string.IsNullOrEmpty(ent.Bairro) && !string.IsNullOrEmpty(entidadeSite.Bairro)) ||
                    !string.IsNullOrEmpty(entidadeSite.Bairro) && !ent.Bairro.ToUpper().Equals(entidadeSite.Bairro.ToUpper()))
            {
                ent.Bairro = entidadeSite.Bairro;
                alteradoEnt = true;
            }

            // Postal code and city code use plain inequality. As with NumCnpj, the site value wins
            // even when it is empty or zero.
            if (ent.Cep != entidadeSite.Cep)
            {
                ent.Cep = entidadeSite.Cep;
                alteradoEnt = true;
            }

            if (ent.CodCidade != entidadeSite.CodCidade)
            {
                ent.CodCidade = entidadeSite.CodCidade;
                alteradoEnt = true;
            }

            // DateTime.MinValue from the site is treated like a missing date. A site date
            // therefore only overwrites when it is a real date that differs from the local one.
            if ((ent.DataNascimento == null && entidadeSite.DataNascimento != null && entidadeSite.DataNascimento != DateTime.MinValue)
                    || (entidadeSite.DataNascimento != null && entidadeSite.DataNascimento != DateTime.MinValue && entidadeSite.DataNascimento != ent.DataNascimento))
            {
                ent.DataNascimento = entidadeSite.DataNascimento;
                alteradoEnt = true;
            }

            // Phone and email values are compared exactly, including case. A site email that
            // differs only in case still counts as a change.
            if ((string.IsNullOrEmpty(ent.Telefone1) && !string.IsNullOrEmpty(entidadeSite.Telefone1)) ||
                    !string.IsNullOrEmpty(entidadeSite.Telefone1) && !ent.Telefone1.Equals(entidadeSite.Telefone1))
            {
                ent.Telefone1 = entidadeSite.Telefone1;
                alteradoEnt = true;
            }

            if ((string.IsNullOrEmpty(ent.Telefone2) && !string.IsNullOrEmpty(entidadeSite.Telefone2)) ||
                    !string.IsNullOrEmpty(entidadeSite.Telefone2) && !ent.Telefone2.Equals(entidadeSite.Telefone2))
            {
                ent.Telefone2 = entidadeSite.Telefone2;
                alteradoEnt = true;
            }

            if ((string.IsNullOrEmpty(ent.Email) && !string.IsNullOrEmpty(entidadeSite.Email)) ||
                    !string.IsNullOrEmpty(entidadeSite.Email) && !ent.Email.Equals(entidadeSite.Email))
            {
                ent.Email = entidadeSite.Email;
                alteradoEnt = true;
            }

            if ((string.IsNullOrEmpty(ent.LogradouroCob) && !string.IsNullOrEmpty(entidadeSite.LogradouroCob)) ||
                    !string.IsNullOrEmpty(entidadeSite.LogradouroCob) && !ent.LogradouroCob.ToUpper().Equals(entidadeSite.LogradouroCob.ToUpper()))
            {
                ent.LogradouroCob = entidadeSite.LogradouroCob;
                alteradoEnt = true;
            }

            if ((string.IsNullOrEmpty(ent.NumeroEnderecoCob) && !string.IsNullOrEmpty(entidadeSite.NumeroEnderecoCob)) ||
                    !string.IsNullOrEmpty(entidadeSite.NumeroEnderecoCob) && !ent.NumeroEnderecoCob.Equals(entidadeSite.NumeroEnderecoCob))
            {
                ent.NumeroEnderecoCob = entidadeSite.NumeroEnderecoCob;
                alteradoEnt = true;
            }

            if ((string.IsNullOrEmpty(ent.ComplementoCobranca) && !string.IsNullOrEmpty(entidadeSite.ComplementoCobranca)) ||
                    !string.IsNullOrEmpty(entidadeSite.ComplementoCobranca) && !ent.ComplementoCobranca.ToUpper().Equals(entidadeSite.ComplementoCobranca.ToUpper()))
            {
                ent.ComplementoCobranca = entidadeSite.ComplementoCobranca;
                alteradoEnt = true;
            }

            if ((string.IsNullOrEmpty(ent.BairroCob) && !string.IsNullOrEmpty(entidadeSite.BairroCob)) ||
                    !string.IsNullOrEmpty(entidadeSite.BairroCob) && !ent.BairroCob.ToUpper().Equals(entidadeSite.BairroCob.ToUpper()))
            {
                ent.BairroCob = entidadeSite.BairroCob;
                alteradoEnt = true;
            }

            // The billing city is taken from the site only when the site code is positive. A zero
            // or negative site code keeps the local one.
            if (ent.CodCidadeCob != entidadeSite.CodCidadeCob && entidadeSite.CodCidadeCob > 0)
            {
                ent.CodCidadeCob = entidadeSite.CodCidadeCob;
                alteradoEnt = true;
            }

            if ((string.IsNullOrEmpty(ent.LogradouroEntrega) && !string.IsNullOrEmpty(entidadeSite.LogradouroEntrega)) ||
                    !string.IsNullOrEmpty(entidadeSite.LogradouroEntrega) && !ent.LogradouroEntrega.ToUpper().Equals(entidadeSite.LogradouroEntrega.ToUpper()))
            {
                ent.LogradouroEntrega = entidadeSite.LogradouroEntrega;
                alteradoEnt = true;
            }

            if ((string.IsNullOrEmpty(ent.NumeroEnderecoEntrega) && !string.IsNullOrEmpty(entidadeSite.NumeroEnderecoEntrega)) ||
                    !string.IsNullOrEmpty(entidadeSite.NumeroEnderecoEntrega) && !ent.NumeroEnderecoEntrega.Equals(entidadeSite.NumeroEnderecoEntrega))
            {
                ent.NumeroEnderecoEntrega = entidadeSite.NumeroEnderecoEntrega;
                alteradoEnt = true;
            }

            if ((string.IsNullOrEmpty(ent.ComplementoEntrega) && !string.IsNullOrEmpty(entidadeSite.ComplementoEntrega)) ||
                    !string.IsNullOrEmpty(entidadeSite.ComplementoEntrega) && !ent.ComplementoEntrega.ToUpper().Equals(entidadeSite.ComplementoEntrega.ToUpper()))
            {
                ent.ComplementoEntrega = entidadeSite.ComplementoEntrega;
                alteradoEnt = true;
            }

            if ((string.IsNullOrEmpty(ent.BairroEntrega) && !string.IsNullOrEmpty(entidadeSite.BairroEntrega)) ||
                    !string.IsNullOrEmpty(entidadeSite.BairroEntrega) && !ent.BairroEntrega.ToUpper().Equals(entidadeSite.BairroEntrega.ToUpper()))
            {
                ent.BairroEntrega = entidadeSite.BairroEntrega;
                alteradoEnt = true;
            }

            // Same positive-code rule for the delivery city: a zero or negative site code keeps
            // the local value.
            if (ent.CodCidadeEntrega != entidadeSite.CodCidadeEntrega && entidadeSite.CodCidadeEntrega > 0)
            {
                ent.CodCidadeEntrega = entidadeSite.CodCidadeEntrega;
                alteradoEnt = true;
            }

            // All detected changes are written in a single AlterarEntidade call.
            if (alteradoEnt)
            {
                try
                {
                    _entidadeRepository.AlterarEntidade(ent);
                }
                catch (Exception ex)
                {
                    // A failed update is logged and not rethrown, so order processing continues
                    // with the unsaved in-memory entity.
                    var log = new LogIntegracaoCommercePlus { Mensagem = $"Erro ao atualizar Entidade {ent.Codigo}: {ex.Message}" };
                    log.IdRegistroCommercePlus = pedidoSite.idpedido;
                    log.IdRegistroIxvinia = string.Empty;
                    RegistrarLog(log, "Clientes");
                }
            }

            return ent;
        }

        /// <summary>
        /// Creates and inserts a new entity from the order. It returns the inserted entity, or null
        /// when PreencherEntidade yields nothing.
        /// </summary>
        private Entidade CriarEntidadeIxvinia(dynamic pedidoSite, string numCnpj)
        {
            try
            {
                var clienteSite = pedidoSite.cliente;
                // The next code is fetched before the entity is built. When PreencherEntidade then
                // returns null, nothing is inserted for that code.
                int? codEntidade = _entidadeRepository.GetProximoCodigo();

                var entidadeSite = PreencherEntidade(pedidoSite, numCnpj, codEntidade, null);

                if (entidadeSite != null)
                    _entidadeRepository.IncluirEntidade(entidadeSite);

                return entidadeSite;
            }
            catch (Exception ex)
            {
                var log = new LogIntegracaoCommercePlus { Mensagem = $"Erro ao Cadastrar Entidade: {ex.Message}" };
                log.IdRegistroCommercePlus = pedidoSite.idpedido;
                log.IdRegistroIxvinia = string.Empty;

                RegistrarLog(log, "Clientes");

                // The caller receives a new Exception carrying only the logged message, after the
                // log entry has already been written.
                throw new Exception(log.Mensagem);
            }
        }
    }
}
