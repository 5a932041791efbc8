/*
 * Defines the root configuration contract. It holds a mode selector that names one portal
 * integration, an email recipient, and one settings object for each supported portal.
 */
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using IntegracaoB2B.Common.Models.PortalVelmeNix;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using IntegracaoB2B.Common.Models.PortalObdador;
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using IntegracaoB2B.Common.Models.PortalWix;
using IntegracaoB2B.Common.Models.PortalJaldaZo;

namespace IntegracaoB2B.Common.Models
{
    public interface IConfiguracaoApi
    {
        /// <summary>
        /// The enum has no explicit values, so VelmeNix is 0 and LanriZo is 6. Reordering the
        /// members changes any numeric value already stored.
        /// </summary>
        public enum EnumModoFuncionamento
        {
            VelmeNix,
            TrayEcommerce,
            CommercePlus,
            Obdador,
            Wix,
            JaldaZo,
            LanriZo
        }

        /// <summary>
        /// Each mode has a matching Config property below; the property for the active mode is the
        /// settings object that applies.
        /// </summary>
        EnumModoFuncionamento ModoFuncionamento { get; set; }
        string DestinatarioEmail { get; set; }
        IConfigVelmeNix ConfigVelmeNix { get; set; }
        IConfigTrayEcommerce ConfigTrayEcommerce { get; set; }
        IConfigCommercePlus ConfigCommercePlus { get; set; }
        IConfigObdador ConfigObdador { get; set; }
        IConfigWix ConfigWix { get; set; }
        IConfigJaldaZo ConfigJaldaZo { get; set; }
        IConfigLanriZo ConfigLanriZo { get; set; }
    }
}
