/*
 * Serializable named numeric stat. Its current value starts from baseValue on first read, and each
 * change made through the setter notifies onChange with the change amount. The attribute index is
 * looked up by name through CharacterAttributeManager once and then cached.
 * CharacterAttributeSaveData stores the name and current value, and writes them back through the
 * setter.
 */
using UnityEngine;

[System.Serializable]
public class CharacterAttribute {
    public delegate void ChangeCallback(string attribute_name, float amount);

    public string attributeName;

    [SerializeField]
    private float baseValue;
    protected float _value;
    protected bool _initialized;

    public ChangeCallback onChange;

    /// <summary>
    /// Not serialized, so after loading this is looked up again from attributeName.
    /// </summary>
    [System.NonSerialized]
    protected int _attributeIndex = -1;

    public int GetAttributeIndex() {
        if (_attributeIndex < 0) {
            _attributeIndex = CharacterAttributeManager.GetInstance().GetAttributeIndex(attributeName);
        }
        return _attributeIndex;
    }

    public float currentValue {
        get {
            if (!_initialized) {
                _initialized = true;
                _value = baseValue;
            }
            return _value;
        }

        set {
            // Only a real change fires onChange, and it passes the difference: going from 10 to 7
            // passes -3. Reading currentValue here first applies baseValue if the value has not
            // been read yet.
            if (currentValue != value) {
                float amount = value - currentValue;
                _value = value;
                if (onChange != null) {
                    onChange(attributeName, amount);
                }
            }
        }
    }

    public static int GetModifierValue(int val) {
        // Negative values count as 0 and the rest are halved, rounding up: 5 gives 3, 4 gives 2
        // and -3 gives 0.
        return Mathf.CeilToInt(Mathf.Max(val, 0) / 2.0f);
    }

    public class CharacterAttributeSaveData {
        public string attributeName;
        public float currentValue;

        public CharacterAttributeSaveData() {
            attributeName = string.Empty;
            currentValue = 0;
        }

        public CharacterAttributeSaveData(CharacterAttribute attribute) {
            attributeName = attribute.attributeName;
            currentValue = attribute.currentValue;
        }

        public void DeserializeData(CharacterAttribute attribute) {
            attribute.attributeName = attributeName;
            attribute.currentValue = currentValue;
            attribute._initialized = true;
        }
    }

    public CharacterAttributeSaveData SerializeData() {
        CharacterAttributeSaveData data = new CharacterAttributeSaveData(this);
        return data;
    }
}
