/*
 * Maps a postal code to a city code: it fetches the address data for the code and finds the city
 * by name and state in the IBGE table. It then looks up the matching city record by IBGE code and
 * creates one if none exists. Any failure yields 0.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Portal.CommercePlus.Models;
using Portal.CommercePlus.Models.IXVINIA2003;
using System;
using System.IO.IsolatedStorage;
using System.Net.Mail;
using System.Net.NetworkInformation;

namespace Portal.CommercePlus.Services
{
    public partial class PedidoService : IPedidoService
    {
        /// <summary>
        /// Returns 0 when the lookup fails, the city is not in the IBGE table, or an exception is
        /// thrown, so callers must treat 0 as no city.
        /// </summary>
        private int ObterCodigoCidade(string cep)
        {
            int retorno = 0;

            try
            {
                // .Result blocks until the async lookup finishes, and an exception there ends in
                // the catch below.
                var result = _utilService.GetDadosCepAsync(cep).Result;
                if (result.Sucesso)
                {
                    // The address JSON is read from IdSite and must hold Cidade and Uf properties,
                    // or the dynamic access throws and the method returns 0.
                    var resultado = JsonConvert.DeserializeObject<dynamic>(result.IdSite);
                    var cidade = Utils.RemoverCaracteresEspeciais(resultado.Cidade.ToString().ToUpper(), false);
                    var uf = resultado.Uf.ToString().ToUpper();
                    Models.IXVINIA2003.IBGECidade vwCidade = _entidadeRepository.GetLayoutIbgeCidadePorNome(cidade, uf);
                    if (vwCidade != null)
                    {
                        var cidadeIxvinia = _entidadeRepository.GetLayoutCidadePorIbge($"{vwCidade.CodigoIBGE}", vwCidade.UFMunicipio);
                        if (cidadeIxvinia != null)
                        {
                            retorno = cidadeIxvinia.Codigo;
                        }
                    }

                    // This runs only when the IBGE city exists but has no local record, so the
                    // record is built from the IBGE name, state and code.
                    if (retorno == 0 && vwCidade != null)
                    {
                        string nomeCidade = !string.IsNullOrEmpty(vwCidade.NomeMunicipio) ? $"{vwCidade.NomeMunicipio}" : string.Empty;
                        string ufCidade = !string.IsNullOrEmpty(vwCidade.UFMunicipio) ? $"{vwCidade.UFMunicipio}" : string.Empty;
                        string codigoIBGE = $"{vwCidade.CodigoIBGE}";
                        var cidadeIxvinia = _entidadeRepository.CriarCidade(nomeCidade, ufCidade, codigoIBGE);
                        if (cidadeIxvinia != null)
                        {
                            retorno = cidadeIxvinia.Codigo;
                        }
                    }
                }

                return retorno;
            }
            catch
            {
                return retorno;
            }
        }
    }
}
