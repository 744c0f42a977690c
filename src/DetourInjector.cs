/*
 * At game startup, queues a patch that redirects PawnRenderer's RenderPawnInternal overload with
 * eight or more parameters to Suppresser.RenderPawnInternal, by overwriting the start of the
 * original's compiled code with a jump. Inject runs as a long event and calls DoInject. DoInject
 * copies the saved doTweak into Suppresser, finds both methods by reflection and passes them to
 * DoDetour, and the outcome is logged.
 */
using Verse;
using RimWorld;
using System;
using System.Reflection;
using System.Linq;
using UnityEngine;

namespace MyLostHead
{
    [StaticConstructorOnStartup]
    static class DetourInjector
    {
        static string AssemblyName
        {
            get
            {
                // Keeps the text before the first comma of the assembly's full name, so "X,
                // Version=..." gives "X", for use as a log prefix.
                return Assembly.GetAssembly(typeof(DetourInjector))
                    .FullName.Split(',').First();
            }
        }

        static DetourInjector()
        {
            // StaticConstructorOnStartup makes RimWorld run this constructor at startup, and the
            // patch itself waits for the queued long event.
            LongEventHandler.QueueLongEvent(Inject, "Initializing", false, null);

            Log.Message("[" + AssemblyName + "] Inject event queued.");
        }

        public static void Inject()
        {

            if (DoInject())
            {
                Log.Message("[" + AssemblyName + "] Detour complete.");
            }
            else
            {
                Log.Error("[" + AssemblyName + "] Failed to get injected properly.");
            }
        }

        static bool DoInject()
        {
            Suppresser.doTweak = LoadedModManager
                .GetMod<MyLostHead>()
                .GetSettings<MyLostHeadSettings>().doTweak;

            MethodInfo[] methodInfos =
                        typeof(PawnRenderer).GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

            MethodInfo method = null;

            foreach (MethodInfo mi in methodInfos)
            {
                // Every method is scanned and a later match replaces an earlier one, so the last
                // overload whose name contains RenderPawnInternal and that takes eight or more
                // parameters is the one patched.
                if (mi.Name.Contains("RenderPawnInternal") && mi.GetParameters().Length > 7)
                {
                    method = mi;
                }
            }

            if (method == null)
            {
                return false;
            }

            MethodInfo destination = typeof(Suppresser).GetMethod("RenderPawnInternal",
                BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

            DoDetour(method, destination);

            return true;
        }

        static unsafe void DoDetour(MethodInfo source, MethodInfo destination)
        {
            if (IntPtr.Size == 8)
            {
                // On 64-bit, the first 12 bytes of the source are overwritten: two bytes at
                // offsets 0–1, the absolute 8-byte destination address at 2–9, and two more at
                // 10–11.
                var sourceBase = (byte*)source.MethodHandle.GetFunctionPointer().ToInt64();

                var destinationPointer = destination.MethodHandle.GetFunctionPointer().ToInt64();
                *(long*)(sourceBase + 2) = destinationPointer;

                *sourceBase = 0x48;  // mov rax, {destinationPointer}
                *(sourceBase + 1) = 0xB8;
                *(sourceBase + 10) = 0xFF;  // jmp rax
                *(sourceBase + 11) = 0xE0;
            }
            else
            {
                var sourceBase = (byte*)source.MethodHandle.GetFunctionPointer().ToInt32();

                var destinationPointer = destination.MethodHandle.GetFunctionPointer().ToInt32();
                // The 5-byte relative jump is measured from the end of the instruction, so a
                // source at 1000 and a destination at 5000 give 5000 - 1000 - 5 = 3995.
                var jump = destinationPointer - (int)sourceBase - 5; // 5 is length of the instruction

                *sourceBase = 0xE9; // jmp 
                *(int*)(sourceBase + 1) = jump;
            }
        }
    }

}
