// Stand-in for vJoy's managed wrapper (vJoyInterfaceWrap) and the vJoy device driver behind it,
// which need Windows. It holds only what NorroVex calls: devices 1 to 16, each with 128 buttons,
// 4 continuous POVs and the axes X to SL1, kept in memory. Every acquire, reset, relinquish and
// changed value is written as one line to standard error (for example "vJoy 3: X=100"), so what
// the device receives can be seen while standard output stays the program's own protocol.
using System;
using System.Collections.Generic;

namespace vJoyInterfaceWrap
{
    public enum VjdStat
    {
        VJD_STAT_OWN,
        VJD_STAT_FREE,
        VJD_STAT_MISS
    }

    // The HID usage ids of the axes.
    public enum HID_USAGES
    {
        HID_USAGE_X = 0x30,
        HID_USAGE_Y = 0x31,
        HID_USAGE_Z = 0x32,
        HID_USAGE_RX = 0x33,
        HID_USAGE_RY = 0x34,
        HID_USAGE_RZ = 0x35,
        HID_USAGE_SL0 = 0x36,
        HID_USAGE_SL1 = 0x37
    }

    public class vJoy
    {
        // Only created by the program; values are written one call at a time.
        public struct JoystickState
        {
        }

        class Device
        {
            public bool owned;
            public int[] axes = new int[8];
            public int[] povs = new int[5];         // 1-based
            public bool[] buttons = new bool[129];  // 1-based

            public Device()
            {
                Neutral();
            }

            // Axes centred in 0 to 32768, POVs neutral (-1), buttons up.
            public void Neutral()
            {
                Array.Fill(axes, 16384);
                Array.Fill(povs, -1);
                Array.Fill(buttons, false);
            }
        }

        readonly Dictionary<uint, Device> devices = new Dictionary<uint, Device>();

        Device Get(uint id)
        {
            if (!devices.TryGetValue(id, out Device device))
            {
                device = new Device();
                devices[id] = device;
            }
            return device;
        }

        static void Log(uint id, string what)
        {
            Console.Error.WriteLine("vJoy " + id + ": " + what);
        }

        public bool vJoyEnabled()
        {
            return true;
        }

        public VjdStat GetVJDStatus(uint id)
        {
            // vJoy's device ids run from 1 to 16.
            if (id < 1 || id > 16) return VjdStat.VJD_STAT_MISS;
            return Get(id).owned ? VjdStat.VJD_STAT_OWN : VjdStat.VJD_STAT_FREE;
        }

        public bool AcquireVJD(uint id)
        {
            if (GetVJDStatus(id) != VjdStat.VJD_STAT_FREE) return false;
            Get(id).owned = true;
            Log(id, "acquired");
            return true;
        }

        public void ResetVJD(uint id)
        {
            Get(id).Neutral();
            Log(id, "reset");
        }

        public void RelinquishVJD(uint id)
        {
            Get(id).owned = false;
            Log(id, "relinquished");
        }

        public int GetVJDButtonNumber(uint id)
        {
            return 128;
        }

        public int GetVJDContPovNumber(uint id)
        {
            return 4;
        }

        // Every device has all eight axes.
        public bool GetVJDAxisExist(uint id, HID_USAGES usage)
        {
            return true;
        }

        public void SetAxis(int value, uint id, HID_USAGES usage)
        {
            int[] axes = Get(id).axes;
            int i = usage - HID_USAGES.HID_USAGE_X;
            if (axes[i] == value) return;
            axes[i] = value;
            Log(id, usage.ToString().Substring("HID_USAGE_".Length) + "=" + value);
        }

        public void SetContPov(int value, uint id, uint nPov)
        {
            int[] povs = Get(id).povs;
            if (povs[nPov] == value) return;
            povs[nPov] = value;
            Log(id, "POV" + nPov + "=" + value);
        }

        public void SetBtn(bool pressed, uint id, uint nBtn)
        {
            bool[] buttons = Get(id).buttons;
            if (buttons[nBtn] == pressed) return;
            buttons[nBtn] = pressed;
            Log(id, "button " + nBtn + (pressed ? " down" : " up"));
        }
    }
}
