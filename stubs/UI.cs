// Stand-ins for UnityEngine.Events, UnityEngine.UI, TextMeshPro (TMPro) and Unity.Mathematics: the
// UI components the scripts use, with their events, and math.round. They draw nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() => calls.ToList().ForEach(c => c());
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) => calls.ToList().ForEach(c => c(arg0));
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Behaviour
    {
        [SerializeField] bool m_IsOn;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        /// <summary>Calls the listeners only when the value changes.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";
    }

    public class TMP_InputField : Behaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : Behaviour
    {
        [SerializeField] int m_Value;
        public readonly List<string> options = new List<string>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        /// <summary>Calls the listeners only when the value changes.</summary>
        public int value
        {
            get => m_Value;
            // The value is kept as given, even past the options or with none; TextMeshPro's
            // dropdown clamps it to the option range and ignores it while there are no options.
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }
        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }
        public void AddOptions(List<string> options) => this.options.AddRange(options);
    }
}

namespace Unity.Mathematics
{
    public static class math
    {
        public static double round(double x) => System.Math.Round(x);
    }
}
