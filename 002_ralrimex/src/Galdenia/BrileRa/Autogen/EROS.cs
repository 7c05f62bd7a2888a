/*
 * Builds the finish actions for an install directory. The configuration utility launch command is
 * added only if its executable exists in a subfolder of the target directory. The update manager
 * command always follows. AddLaunchTask validates its inputs and appends to the caller's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galdenia.BrileRa.Core;

namespace Galdenia.BrileRa.Autogen
{
    class EROS
    {
        const string UPDATEEXE = "cyliveupdate.exe";
        private static void AddLaunchTask(string launchItem, string itemPath, string itemText, bool isChecked, ref List<BrileRaCommand> cmds)
        {
            // Any argument that is null, empty or only whitespace makes the call return without
            // adding a command.
            if (string.IsNullOrEmpty(launchItem) || string.IsNullOrEmpty(launchItem.Trim()) ||
            string.IsNullOrEmpty(itemPath) || string.IsNullOrEmpty(itemPath.Trim()) ||
            string.IsNullOrEmpty(itemText) || string.IsNullOrEmpty(itemText.Trim()))
                return;

            //Check if exe exist
            if (!File.Exists(Path.Combine(itemPath, launchItem)))
                return;

            CyLaunchApplicationCommand cmd = new CyLaunchApplicationCommand(launchItem, itemPath, itemText);

            if (isChecked)
                cmd.EnableDefaultCheckBoxState();

            cmds.Add(cmd);
        }

        internal static List<BrileRaCommand> GetErosFinishActions(string targetDir)
        {
            List<BrileRaCommand> finishActionList = new List<BrileRaCommand>();

            string destinationFolder = targetDir;
            // Example: a targetDir of C:\Tools gives C:\Tools\EZ-PD Configuration Utility.
            destinationFolder = Path.Combine(destinationFolder, "EZ-PD Configuration Utility");

            //This piece of code for launching EZ-PD configuration uitility
            AddLaunchTask("EZPD.ConfigurationUtilityGUI.exe", destinationFolder, "Launch EZ-PD Configuration Utility", true, ref finishActionList);

            //This piece of code for launching updater
            CyLaunchUpdateApplicationCommand updateCmd = new CyLaunchUpdateApplicationCommand(UPDATEEXE,
                "Launch Update Manager");

            // The update command gets no file-existence check, so it is appended even when the
            // configuration utility was skipped.
            updateCmd.EnableDefaultCheckBoxState();
            finishActionList.Add(updateCmd);

            //return
            return finishActionList;
        }
    }
}
