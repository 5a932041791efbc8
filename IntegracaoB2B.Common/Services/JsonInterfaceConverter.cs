/*
 * Lets Json.NET read a property typed as TInterface by creating a new TConcrete, which it then
 * fills from the JSON.
 */
using Newtonsoft.Json.Converters;

namespace IntegracaoB2B.Common.Services
{
    public class JsonInterfaceConverter<TInterface, TConcrete> : CustomCreationConverter<TInterface>
        where TConcrete : TInterface, new()
    {
        public override TInterface Create(Type objectType)
        {
            return new TConcrete();
        }
    }
}
