/*
 * Reads saved item records from JSON and picks weapon, equipment or base item save data. It uses
 * the itemType field, or, when that is absent, the fields the JSON contains. Writing is left to
 * Json.NET's default handling.
 */
using Newtonsoft.Json;

public class BaseItemJsonConverter : JsonConverter {
    
    public BaseItemJsonConverter() {
    }

    public override bool CanConvert(System.Type objectType) {
        return (typeof(BaseItem.ItemSaveData).IsAssignableFrom(objectType));
    }

    public override object ReadJson(Newtonsoft.Json.JsonReader reader, System.Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer) {
        Newtonsoft.Json.Linq.JObject jo = Newtonsoft.Json.Linq.JObject.Load(reader);

        // Any other itemType value, such as 'Item', falls through to the base record at the end.
        if (jo.Property("itemType") != null) {
            if ((string)jo.Property("itemType").Value == "Weapon") {
                return jo.ToObject<Weapon.WeaponSaveData>();
            } else if ((string)jo.Property("itemType").Value == "Equipment") {
                return jo.ToObject<BaseEquipment.EquipmentSaveData>();
            }
        } else {
            // Try to guess the type
            if (jo.Property("currentAmmo") != null) {
                return jo.ToObject<Weapon.WeaponSaveData>();
            } else if (jo.Property("mods") != null) {
                return jo.ToObject<BaseEquipment.EquipmentSaveData>();
            }
        }
        return jo.ToObject<BaseItem.ItemSaveData>();
    }

    /// <summary>
    /// False makes Json.NET write these types normally without calling WriteJson.
    /// </summary>
    public override bool CanWrite { get { return false; } }

    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
    {
        throw new System.NotImplementedException("Unnecessary because CanWrite is false. The type will skip the converter.");
    }
}
