/*
 * Reads every .json file in a fixed folder, parses each with Newtonsoft's untyped deserialization,
 * and hands those carrying an idpedido, with their raw text, to CriarPedidoIxviniaArquivo, adding
 * its return value to TotalAtualizados. Any exception ends the run, putting its message in
 * MensagemRetorno with Sucesso still false.
 */
using System;
using System.IO;
using Dapper;
using FirebirdSql.Data.FirebirdClient;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Newtonsoft.Json;
using Portal.CommercePlus.Repository;
using System.Text.Json;
using System.Net.Http;

namespace Portal.CommercePlus.Services
{
    public partial class PedidoService : IPedidoService
    {
        /// <summary>
        /// The result starts unsuccessful with zero counts, so failure paths report those defaults.
        /// </summary>
        public ResultIntegracaoCommercePlus SincronizarPedidosDeArquivos()
        {
            var resultadoOperacao = new ResultIntegracaoCommercePlus
            {
                ExisteProximaPagina = false,
                QuantidadeRegistros = 0,
                TotalAtualizados = 0,
                Sucesso = false,
                MensagemRetorno = string.Empty
            };

            try
            {
                var path = @"D:\Compartilhado\Clientes\DotNet\Brisalin\IntegracaoCommercePlus\Arquivos\";
                // Only .json files directly in this folder are read; subfolders are not searched.
                var filePaths = Directory.EnumerateFiles(path, "*.json");

                foreach (var file in filePaths)
                {
                    string content = File.ReadAllText(file);

                    // Untyped deserialization gives a dynamic JSON token, so idpedido is looked up
                    // by name at runtime.
                    dynamic item = JsonConvert.DeserializeObject(content);

                    // A file holding only the JSON literal null yields null here and is skipped.
                    if (!(item == null))
                    {
                        // A file whose JSON has no idpedido gives null here and is skipped.
                        var idPedido = item.idpedido?.ToString();

                        if (!string.IsNullOrEmpty(idPedido))
                        {
                            resultadoOperacao.TotalAtualizados += CriarPedidoIxviniaArquivo(item, content);
                        }
                    }
                }

                // Succeeds only when every file in the folder was counted in TotalAtualizados.
                resultadoOperacao.Sucesso = resultadoOperacao.TotalAtualizados == filePaths.Count();
                return resultadoOperacao;

            }
            catch(Exception ex)
            {
                // Files after the failing one are not processed; counts already added stay in the
                // result.
                resultadoOperacao.MensagemRetorno = ex.Message;
                return resultadoOperacao;
            }
        }
    }
}
