/*
 * Root settings object read from JSON, holding a run mode, a DestinatarioEmail string and one
 * settings section per integration portal. Each section property is typed as an interface, which
 * Json.NET cannot instantiate by itself, so each property carries a converter that names the
 * concrete class to build. A section missing from the JSON stays null, so code that reads a
 * portal's settings must check for null before using them.
 */
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using IntegracaoB2B.Common.Models.PortalVelmeNix;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using IntegracaoB2B.Common.Models.PortalObdador;
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using IntegracaoB2B.Common.Models.PortalWix;
using IntegracaoB2B.Common.Models.PortalJaldaZo;
using IntegracaoB2B.Common.Services;
using Newtonsoft.Json;

namespace IntegracaoB2B.Common.Models
{
    public class ConfiguracaoApi : IConfiguracaoApi
    {
        public IConfiguracaoApi.EnumModoFuncionamento ModoFuncionamento { get; set; }
        public string DestinatarioEmail { get; set; }


        /// <summary>
        /// Unlike the sections below, this builds ConfigVelmeNix directly with
        /// Deserialize&lt;T&gt;. T must implement IConfigVelmeNix, or the assignment fails when
        /// reading.
        /// </summary>
        [JsonConverter(typeof(ConfiguracaoConverter<ConfigVelmeNix>))] 
        public IConfigVelmeNix ConfigVelmeNix { get; set; }


        /// <summary>
        /// JsonInterfaceConverter creates a ConfigTrayEcommerce and fills it from the JSON object,
        /// and a JSON null yields null. CustomCreationConverter does not write, so serializing this
        /// property uses the runtime object's own properties.
        /// </summary>
        [JsonConverter(typeof(JsonInterfaceConverter<IConfigTrayEcommerce, ConfigTrayEcommerce>))]
        public IConfigTrayEcommerce ConfigTrayEcommerce { get; set; }


        [JsonConverter(typeof(JsonInterfaceConverter<IConfigCommercePlus, ConfigCommercePlus>))]
        public IConfigCommercePlus ConfigCommercePlus { get; set; }

        [JsonConverter(typeof(JsonInterfaceConverter<IConfigObdador, ConfigObdador>))]
        public IConfigObdador ConfigObdador { get; set; }


        [JsonConverter(typeof(JsonInterfaceConverter<IConfigWix, ConfigWix>))]
        public IConfigWix ConfigWix { get; set; }



        [JsonConverter(typeof(JsonInterfaceConverter<IConfigJaldaZo, ConfigJaldaZo>))]
        public IConfigJaldaZo ConfigJaldaZo { get; set; }



        [JsonConverter(typeof(JsonInterfaceConverter<IConfigLanriZo, ConfigLanriZo>))]
        public IConfigLanriZo ConfigLanriZo { get; set; }
    }
}
