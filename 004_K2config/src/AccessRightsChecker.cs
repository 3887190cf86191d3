/*
 * Decides whether an AccessRight level grants a given feature or operation by casting the value to
 * int and comparing it with one of three fixed thresholds: 3, 5 or 7. Each check is a pure
 * function of its argument, with no shared state and no required call order. Every test is ">=",
 * so the tiers nest: a level that passes a 7 check also passes every 5 and 3 check, and a level
 * below 3 passes none. The results depend only on the numeric order of the enum, so renumbering
 * its members shifts every answer here.
 */
using System.Runtime.CompilerServices;
using Evrivik.Classes;

namespace K2config
{
    /// <summary>
    /// Each method writes out its own threshold literal, and no table or constant links methods
    /// that share a tier. Moving a feature to another tier means editing only its own method, and
    /// keeping related checks consistent is done by hand.
    /// </summary>
    public static class AccessRightsChecker
    {
        /// <summary>
        /// NoInlining stops the JIT from inlining this method into its callers, so each check stays
        /// a separate call even though its body is a single comparison.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasMonitoring(AccessRight right)
        {
            // Example: a right with integer value 3 or 4 passes, and value 2 fails. The cast
            // accepts any underlying number, so a value outside the enum's declared members is not
            // rejected and is simply compared.
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasSpontaneousMode(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasGetDataForm(AccessRight right)
        {
            // Top tier. A value of 5 fails here even though it passes HasArchives and
            // HasArchiveDelete; only 7 or above passes.
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasArchives(AccessRight right)
        {
            // Viewing archives needs 3, while both delete checks below need 5. A level of 3 or 4
            // can therefore read archives but cannot delete them.
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasArchiveDelete(AccessRight right)
        {
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasArchivesDeleteAll(AccessRight right)
        {
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasDatapointSetValue(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasConfigurationEdit(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasConfigurationWrite(AccessRight right)
        {
            // This write check uses the same threshold as HasConfigurationEdit, so any level that
            // may edit the configuration may also write it. The users and calibration pairs below
            // do not work this way.
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasUsersEdit(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasUsersWrite(AccessRight right)
        {
            // Editing users needs 3 but writing them needs 5. A level of 4 passes HasUsersEdit yet
            // fails here.
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasCalibrationEdit(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasCalibrationWrite(AccessRight right)
        {
            // Calibration uses the same 3/5 split as the users pair, so edit access alone does not
            // allow writing.
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasCOAChange(AccessRight right)
        {
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasSerialsListChange(AccessRight right)
        {
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasSerialNumberChange(AccessRight right)
        {
            // Changing a single serial number needs 7, one tier above HasSerialsListChange. A
            // level of 5 or 6 can change the list but not the number.
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasFirmwareWrite(AccessRight right)
        {
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasDateTimeChange(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasRTCSetup(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasFileSystemBrowser(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasFileSystemFormat(AccessRight right)
        {
            // Browsing and reading the file system need 3, while format, create, delete and rename
            // all need 5.
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasFileSystemCreate(AccessRight right)
        {
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasFileSystemDelete(AccessRight right)
        {
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasFileSystemRename(AccessRight right)
        {
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasFileSystemRead(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasTerminal(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasPowerSources(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasPowerSourcesChange(AccessRight right)
        {
            // Power sources and counters both split viewing at 3 from changing at 5.
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasSystemLog(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasSystemVariables(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasCounters(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasCountersChange(AccessRight right)
        {
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasRFiSettingsChange(AccessRight right)
        {
            // Both RFi checks, settings change here and HasRFiInterception further down, sit at 5.
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasSPLDebugChange(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasConfig5Edit(AccessRight right)
        {
            // This check and each following editor or tool check through HasMD5Tool require the
            // top tier of 7.
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasEnumsEdit(AccessRight right)
        {
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasMemoryStructuresEdit(AccessRight right)
        {
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasIconsEdit(AccessRight right)
        {
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasLanguageSupportEdit(AccessRight right)
        {
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasDatabasePublish(AccessRight right)
        {
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasFilesUploader(AccessRight right)
        {
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasMD5Tool(AccessRight right)
        {
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasRFiInterception(AccessRight right)
        {
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasConnectionTemplatesPasswordRemember(AccessRight right)
        {
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasServiceUserChange(AccessRight right)
        {
            // Changing the service user needs 5, but HasManufacturerChange below needs 7. A level
            // of 5 or 6 can do the first but not the second.
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasManufacturerChange(AccessRight right)
        {
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasSecurityLog(AccessRight right)
        {
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasWorkModeSet(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasEEPROMEdit(AccessRight right)
        {
            // EEPROM editing sits in the top tier alongside the structural editors.
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasSPLWatch(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasDataFlashUserSecurityRegisterWrite(AccessRight right)
        {
            // The DataFlash checks split by tier: reading needs 3, while both the
            // security-register write and the bad-page write need 7. There is no DataFlash check
            // at 5.
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasDataFlashRead(AccessRight right)
        {
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasSPLEdit(AccessRight right)
        {
            // Every SPL check (watch, edit and debug change) shares the lowest threshold of 3.
            return (int)right >= 3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasDataFlashBadPageWrite(AccessRight right)
        {
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasPowerCurrSetup(AccessRight right)
        {
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasGlobalErrorSet(AccessRight right)
        {
            // Setting a global error needs 5, the same tier as the erase and delete operations
            // that follow.
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasEraseSystemLog(AccessRight right)
        {
            // Erasing the system log needs 5, while viewing it through HasSystemLog needs only 3.
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasEraseSystemVariables(AccessRight right)
        {
            // Erasing and deleting system variables both need 5, against 3 for HasSystemVariables.
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasConfigurationTools(AccessRight right)
        {
            // Configuration tools and the universal template editor both need 7, even though
            // ordinary configuration edit and write need only 3.
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasUniversalTemplateEdit(AccessRight right)
        {
            return (int)right >= 7;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasDeleteSystemVariable(AccessRight right)
        {
            return (int)right >= 5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasDatapointsBlocking(AccessRight right)
        {
            // Blocking datapoints uses the lowest tier, the same as HasDatapointSetValue. Any
            // level of 3 or above passes both.
            return (int)right >= 3;
        }
    }
}
