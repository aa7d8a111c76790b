/*
 * Feeds a vJoy virtual joystick from text on standard input. The first argument picks the device
 * ID, and the device is acquired or reused if this process already owns it. Its capabilities are
 * printed, then each CSV line from stdin is applied as axis, POV and button values. Output lines
 * start with "STATUS:" or "ERROR:". The static id and joystick are set in Main before the loop
 * uses them, and the device is released once input ends or an EXIT/SHUTDOWN line arrives.
 */
using System;
using vJoyInterfaceWrap;

namespace NorroVex
{
    class Program
    {
        /// <summary>
        /// Defaults to 1 when the first argument is missing or does not parse as an unsigned
        /// integer; for example "-2" or "abc" leaves it at 1.
        /// </summary>
        public static uint id = 1;
        public static vJoy joystick;
        public static vJoy.JoystickState iReport;

        static void Main(string[] args)
        {
            // Only the first argument is read; any further arguments are ignored.
            if (args.Length > 0 && uint.TryParse(args[0], out uint parsedId))
            {
                id = parsedId;
            }

            joystick = new vJoy();
            iReport = new vJoy.JoystickState();

            if (!joystick.vJoyEnabled())
            {
                Console.WriteLine("ERROR: vJoy driver is not enabled.");
                return;
            }

            VjdStat status = joystick.GetVJDStatus(id);
            // A free device is acquired here, and one already owned by this process is reused as
            // is. Any other status exits before the device is touched, so no release is needed on
            // these early returns.
            if (status == VjdStat.VJD_STAT_FREE)
            {
                if (!joystick.AcquireVJD(id))
                {
                    Console.WriteLine("ERROR: Failed to acquire vJoy device ID " + id);
                    return;
                }
            }
            else if (status != VjdStat.VJD_STAT_OWN)
            {
                Console.WriteLine("ERROR: vJoy device ID " + id + " is in use or unavailable.");
                return;
            }

            joystick.ResetVJD(id);
            Console.WriteLine("STATUS: VJOY_CONNECTED");

            // Check hardware specifications
            int nButtons = joystick.GetVJDButtonNumber(id);
            int nPov = joystick.GetVJDContPovNumber(id);
            bool axX = joystick.GetVJDAxisExist(id, HID_USAGES.HID_USAGE_X);
            bool axY = joystick.GetVJDAxisExist(id, HID_USAGES.HID_USAGE_Y);
            bool axZ = joystick.GetVJDAxisExist(id, HID_USAGES.HID_USAGE_Z);
            bool axRX = joystick.GetVJDAxisExist(id, HID_USAGES.HID_USAGE_RX);
            bool axRY = joystick.GetVJDAxisExist(id, HID_USAGES.HID_USAGE_RY);
            bool axRZ = joystick.GetVJDAxisExist(id, HID_USAGES.HID_USAGE_RZ);
            bool axSL0 = joystick.GetVJDAxisExist(id, HID_USAGES.HID_USAGE_SL0);
            bool axSL1 = joystick.GetVJDAxisExist(id, HID_USAGES.HID_USAGE_SL1);

            // Each axis flag prints as 1 or 0, for example "X=1,Y=1,Z=0". The feed loop writes its
            // axes whether or not they are reported as present.
            Console.WriteLine($"STATUS: VJOY_CAPABILITIES:Buttons={nButtons},POVs={nPov},X={(axX?1:0)},Y={(axY?1:0)},Z={(axZ?1:0)},RX={(axRX?1:0)},RY={(axRY?1:0)},RZ={(axRZ?1:0)},SL0={(axSL0?1:0)},SL1={(axSL1?1:0)}");
            
            // Main feed loop: reads CSV lines from stdin.
            // Values are passed to the vJoy device unchanged.
            //
            // Standard format: 8 axis values + 4 POV values + 4 button bitmasks = 16 CSV tokens
            //   [x, y, z, rx, ry, rz, sl0, sl1,
            //    pov1, pov2, pov3, pov4,
            //    btnMask1, btnMask2, btnMask3, btnMask4]
            // Compact format: 6 axis values + 1 POV value + 1 button bitmask = 8 CSV tokens
            //   [x, y, z, rx, ry, rz, pov1, buttonMask]

            string line;
            // ReadLine returns null at end of input, which ends the loop just as EXIT does and
            // leads to the release below.
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // The check runs after trimming and is case-sensitive, so "exit" is not a command.
                // As a one-token line it matches neither format and is ignored.
                if (line == "EXIT" || line == "SHUTDOWN") break;
                if (string.IsNullOrEmpty(line)) continue;

                try
                {
                    // Tokens are not trimmed here, but int.Parse accepts surrounding whitespace,
                    // so "100, 200" still parses.
                    string[] vals = line.Split(',');

                    // The token count picks the format. Sixteen or more means standard and extra
                    // tokens are ignored; 8 to 15 means compact and only the first 8 are used;
                    // fewer than 8 does nothing.
                    if (vals.Length >= 16)
                    {
                        // Every token is parsed before any Set call, so one bad token drops the
                        // whole line and leaves the device unchanged.
                        int str = int.Parse(vals[0]);
                        int thr = int.Parse(vals[1]);
                        int brk = int.Parse(vals[2]);
                        int clt = int.Parse(vals[3]);
                        int hnd = int.Parse(vals[4]);
                        int rz  = int.Parse(vals[5]);
                        int sl0 = int.Parse(vals[6]);
                        int sl1 = int.Parse(vals[7]);
                        int p1  = int.Parse(vals[8]);
                        int p2  = int.Parse(vals[9]);
                        int p3  = int.Parse(vals[10]);
                        int p4  = int.Parse(vals[11]);
                        // Masks are parsed as uint, so a negative value throws and the line is
                        // skipped, while 4294967295 presses all 32 buttons of its group.
                        uint m1 = uint.Parse(vals[12]);
                        uint m2 = uint.Parse(vals[13]);
                        uint m3 = uint.Parse(vals[14]);
                        uint m4 = uint.Parse(vals[15]);

                        joystick.SetAxis(str, id, HID_USAGES.HID_USAGE_X);
                        joystick.SetAxis(thr, id, HID_USAGES.HID_USAGE_Y);
                        joystick.SetAxis(brk, id, HID_USAGES.HID_USAGE_Z);
                        joystick.SetAxis(clt, id, HID_USAGES.HID_USAGE_RX);
                        joystick.SetAxis(hnd, id, HID_USAGES.HID_USAGE_RY);
                        joystick.SetAxis(rz,  id, HID_USAGES.HID_USAGE_RZ);
                        joystick.SetAxis(sl0, id, HID_USAGES.HID_USAGE_SL0);
                        joystick.SetAxis(sl1, id, HID_USAGES.HID_USAGE_SL1);

                        joystick.SetContPov(p1, id, 1);
                        joystick.SetContPov(p2, id, 2);
                        joystick.SetContPov(p3, id, 3);
                        joystick.SetContPov(p4, id, 4);

                        // All 128 buttons: vJoy buttons are 1-based.
                        // m1 covers buttons 1-32, m2 covers 33-64, m3 covers 65-96, m4 covers 97-128.
                        for (uint i = 0; i < 32; i++)
                        {
                            // Bit i maps to button i+1 of its group. For example m1 = 5 (binary
                            // 101) presses buttons 1 and 3 and releases 2 and 4–32; m2 = 1 presses
                            // button 33.
                            joystick.SetBtn((m1 & (1u << (int)i)) != 0, id, i + 1);
                            joystick.SetBtn((m2 & (1u << (int)i)) != 0, id, i + 33);
                            joystick.SetBtn((m3 & (1u << (int)i)) != 0, id, i + 65);
                            joystick.SetBtn((m4 & (1u << (int)i)) != 0, id, i + 97);
                        }
                    }
                    else if (vals.Length >= 8)
                    {
                        // Compact lines never write SL0, SL1, POVs 2–4 or buttons 33–128, so those
                        // keep whatever values they last had.
                        int str = int.Parse(vals[0]);
                        int thr = int.Parse(vals[1]);
                        int brk = int.Parse(vals[2]);
                        int clt = int.Parse(vals[3]);
                        int hnd = int.Parse(vals[4]);
                        int rz  = int.Parse(vals[5]);
                        int p1  = int.Parse(vals[6]);
                        uint m1 = uint.Parse(vals[7]);

                        joystick.SetAxis(str, id, HID_USAGES.HID_USAGE_X);
                        joystick.SetAxis(thr, id, HID_USAGES.HID_USAGE_Y);
                        joystick.SetAxis(brk, id, HID_USAGES.HID_USAGE_Z);
                        joystick.SetAxis(clt, id, HID_USAGES.HID_USAGE_RX);
                        joystick.SetAxis(hnd, id, HID_USAGES.HID_USAGE_RY);
                        joystick.SetAxis(rz,  id, HID_USAGES.HID_USAGE_RZ);

                        joystick.SetContPov(p1, id, 1);

                        for (uint i = 0; i < 32; i++)
                        {
                            joystick.SetBtn((m1 & (1u << (int)i)) != 0, id, i + 1);
                        }
                    }
                }
                catch (Exception) { /* skip malformed lines */ }
            }

            // Releasing the device here makes it free again for other processes.
            joystick.RelinquishVJD(id);
            Console.WriteLine("STATUS: VJOY_DISCONNECTED");
        }
    }   // class Program
}   // namespace NorroVex
