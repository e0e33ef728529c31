using System;
using System.Data.SQLite;
using System.IO;

namespace Garvifen.Terminal.Modules.Properties
{
    /// <summary>
    /// The layer's resources. terminaldb is the template database that Create() writes: it is
    /// built from the schema script terminaldb.sql (embedded in this assembly), which is already at
    /// the newest structure version. VersionN is the upgrade step from version N: the template
    /// carries every table, so a step only records its new version in CONFIG, as
    /// UpdateDbStructureInternal expects of each script.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Each read runs the whole schema script into a new temporary database and returns that
        /// file's bytes. Every get repeats this work and the disk I/O, so a caller that needs the
        /// bytes more than once should keep the array.
        /// </summary>
        internal static byte[] terminaldb
        {
            get
            {
                string schema;
                // The name must equal the manifest name of the embedded script, namespace prefix
                // included. If it does not, the stream is null and the StreamReader constructor
                // throws ArgumentNullException.
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Garvifen.Terminal.Modules.Properties.terminaldb.sql"))
                using (var reader = new StreamReader(stream))
                    schema = reader.ReadToEnd();

                // A new GUID per call keeps two simultaneous reads from sharing one temporary
                // file. The "N" format writes 32 hex digits without dashes.
                var path = Path.Combine(Path.GetTempPath(), "terminaldb_" + Guid.NewGuid().ToString("N") + ".db");
                try
                {
                    // Pooling=False makes disposing the connection really close the file.
                    // ReadAllBytes then sees the finished database, and File.Delete is not blocked
                    // by a pooled handle.
                    using (var connection = new SQLiteConnection($"Data Source={path};Pooling=False"))
                    {
                        connection.Open();
                        // The script may hold many statements; all of them run through this one
                        // command.
                        using (var command = new SQLiteCommand(schema, connection))
                            command.ExecuteNonQuery();
                    }

                    // Read only after the using block has closed the connection.
                    return File.ReadAllBytes(path);
                }
                finally
                {
                    // Runs whether the script succeeded or not, so no temporary file outlives the
                    // call. An exception thrown here replaces one thrown by the script.
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Step N sets dbVersion to N + 1 and changes nothing else. Applied in order from the
        /// stored version, a database at 7 runs Version7 through Version110 and ends at 111. If
        /// CONFIG has no dbVersion row, the UPDATE matches nothing and the version stays as it was.
        /// The value is written as text.
        /// </summary>
        internal static string Version1 => "UPDATE CONFIG SET value = '2' WHERE key = 'dbVersion';";
        internal static string Version2 => "UPDATE CONFIG SET value = '3' WHERE key = 'dbVersion';";
        internal static string Version3 => "UPDATE CONFIG SET value = '4' WHERE key = 'dbVersion';";
        internal static string Version4 => "UPDATE CONFIG SET value = '5' WHERE key = 'dbVersion';";
        internal static string Version5 => "UPDATE CONFIG SET value = '6' WHERE key = 'dbVersion';";
        internal static string Version6 => "UPDATE CONFIG SET value = '7' WHERE key = 'dbVersion';";
        internal static string Version7 => "UPDATE CONFIG SET value = '8' WHERE key = 'dbVersion';";
        internal static string Version8 => "UPDATE CONFIG SET value = '9' WHERE key = 'dbVersion';";
        internal static string Version9 => "UPDATE CONFIG SET value = '10' WHERE key = 'dbVersion';";
        internal static string Version10 => "UPDATE CONFIG SET value = '11' WHERE key = 'dbVersion';";
        internal static string Version11 => "UPDATE CONFIG SET value = '12' WHERE key = 'dbVersion';";
        internal static string Version12 => "UPDATE CONFIG SET value = '13' WHERE key = 'dbVersion';";
        internal static string Version13 => "UPDATE CONFIG SET value = '14' WHERE key = 'dbVersion';";
        internal static string Version14 => "UPDATE CONFIG SET value = '15' WHERE key = 'dbVersion';";
        internal static string Version15 => "UPDATE CONFIG SET value = '16' WHERE key = 'dbVersion';";
        internal static string Version16 => "UPDATE CONFIG SET value = '17' WHERE key = 'dbVersion';";
        internal static string Version17 => "UPDATE CONFIG SET value = '18' WHERE key = 'dbVersion';";
        internal static string Version18 => "UPDATE CONFIG SET value = '19' WHERE key = 'dbVersion';";
        internal static string Version19 => "UPDATE CONFIG SET value = '20' WHERE key = 'dbVersion';";
        internal static string Version20 => "UPDATE CONFIG SET value = '21' WHERE key = 'dbVersion';";
        internal static string Version21 => "UPDATE CONFIG SET value = '22' WHERE key = 'dbVersion';";
        internal static string Version22 => "UPDATE CONFIG SET value = '23' WHERE key = 'dbVersion';";
        internal static string Version23 => "UPDATE CONFIG SET value = '24' WHERE key = 'dbVersion';";
        internal static string Version24 => "UPDATE CONFIG SET value = '25' WHERE key = 'dbVersion';";
        internal static string Version25 => "UPDATE CONFIG SET value = '26' WHERE key = 'dbVersion';";
        internal static string Version26 => "UPDATE CONFIG SET value = '27' WHERE key = 'dbVersion';";
        internal static string Version27 => "UPDATE CONFIG SET value = '28' WHERE key = 'dbVersion';";
        internal static string Version28 => "UPDATE CONFIG SET value = '29' WHERE key = 'dbVersion';";
        internal static string Version29 => "UPDATE CONFIG SET value = '30' WHERE key = 'dbVersion';";
        internal static string Version30 => "UPDATE CONFIG SET value = '31' WHERE key = 'dbVersion';";
        internal static string Version31 => "UPDATE CONFIG SET value = '32' WHERE key = 'dbVersion';";
        internal static string Version32 => "UPDATE CONFIG SET value = '33' WHERE key = 'dbVersion';";
        internal static string Version33 => "UPDATE CONFIG SET value = '34' WHERE key = 'dbVersion';";
        internal static string Version34 => "UPDATE CONFIG SET value = '35' WHERE key = 'dbVersion';";
        internal static string Version35 => "UPDATE CONFIG SET value = '36' WHERE key = 'dbVersion';";
        internal static string Version36 => "UPDATE CONFIG SET value = '37' WHERE key = 'dbVersion';";
        internal static string Version37 => "UPDATE CONFIG SET value = '38' WHERE key = 'dbVersion';";
        internal static string Version38 => "UPDATE CONFIG SET value = '39' WHERE key = 'dbVersion';";
        internal static string Version39 => "UPDATE CONFIG SET value = '40' WHERE key = 'dbVersion';";
        internal static string Version40 => "UPDATE CONFIG SET value = '41' WHERE key = 'dbVersion';";
        internal static string Version41 => "UPDATE CONFIG SET value = '42' WHERE key = 'dbVersion';";
        internal static string Version42 => "UPDATE CONFIG SET value = '43' WHERE key = 'dbVersion';";
        internal static string Version43 => "UPDATE CONFIG SET value = '44' WHERE key = 'dbVersion';";
        internal static string Version44 => "UPDATE CONFIG SET value = '45' WHERE key = 'dbVersion';";
        internal static string Version45 => "UPDATE CONFIG SET value = '46' WHERE key = 'dbVersion';";
        internal static string Version46 => "UPDATE CONFIG SET value = '47' WHERE key = 'dbVersion';";
        internal static string Version47 => "UPDATE CONFIG SET value = '48' WHERE key = 'dbVersion';";
        internal static string Version48 => "UPDATE CONFIG SET value = '49' WHERE key = 'dbVersion';";
        internal static string Version49 => "UPDATE CONFIG SET value = '50' WHERE key = 'dbVersion';";
        internal static string Version50 => "UPDATE CONFIG SET value = '51' WHERE key = 'dbVersion';";
        internal static string Version51 => "UPDATE CONFIG SET value = '52' WHERE key = 'dbVersion';";
        internal static string Version52 => "UPDATE CONFIG SET value = '53' WHERE key = 'dbVersion';";
        internal static string Version53 => "UPDATE CONFIG SET value = '54' WHERE key = 'dbVersion';";
        internal static string Version54 => "UPDATE CONFIG SET value = '55' WHERE key = 'dbVersion';";
        internal static string Version55 => "UPDATE CONFIG SET value = '56' WHERE key = 'dbVersion';";
        internal static string Version56 => "UPDATE CONFIG SET value = '57' WHERE key = 'dbVersion';";
        internal static string Version57 => "UPDATE CONFIG SET value = '58' WHERE key = 'dbVersion';";
        internal static string Version58 => "UPDATE CONFIG SET value = '59' WHERE key = 'dbVersion';";
        internal static string Version59 => "UPDATE CONFIG SET value = '60' WHERE key = 'dbVersion';";
        internal static string Version60 => "UPDATE CONFIG SET value = '61' WHERE key = 'dbVersion';";
        internal static string Version61 => "UPDATE CONFIG SET value = '62' WHERE key = 'dbVersion';";
        internal static string Version62 => "UPDATE CONFIG SET value = '63' WHERE key = 'dbVersion';";
        internal static string Version63 => "UPDATE CONFIG SET value = '64' WHERE key = 'dbVersion';";
        internal static string Version64 => "UPDATE CONFIG SET value = '65' WHERE key = 'dbVersion';";
        internal static string Version65 => "UPDATE CONFIG SET value = '66' WHERE key = 'dbVersion';";
        internal static string Version66 => "UPDATE CONFIG SET value = '67' WHERE key = 'dbVersion';";
        internal static string Version67 => "UPDATE CONFIG SET value = '68' WHERE key = 'dbVersion';";
        internal static string Version68 => "UPDATE CONFIG SET value = '69' WHERE key = 'dbVersion';";
        internal static string Version69 => "UPDATE CONFIG SET value = '70' WHERE key = 'dbVersion';";
        internal static string Version70 => "UPDATE CONFIG SET value = '71' WHERE key = 'dbVersion';";
        internal static string Version71 => "UPDATE CONFIG SET value = '72' WHERE key = 'dbVersion';";
        internal static string Version72 => "UPDATE CONFIG SET value = '73' WHERE key = 'dbVersion';";
        internal static string Version73 => "UPDATE CONFIG SET value = '74' WHERE key = 'dbVersion';";
        internal static string Version74 => "UPDATE CONFIG SET value = '75' WHERE key = 'dbVersion';";
        internal static string Version75 => "UPDATE CONFIG SET value = '76' WHERE key = 'dbVersion';";
        internal static string Version76 => "UPDATE CONFIG SET value = '77' WHERE key = 'dbVersion';";
        internal static string Version77 => "UPDATE CONFIG SET value = '78' WHERE key = 'dbVersion';";
        internal static string Version78 => "UPDATE CONFIG SET value = '79' WHERE key = 'dbVersion';";
        internal static string Version79 => "UPDATE CONFIG SET value = '80' WHERE key = 'dbVersion';";
        internal static string Version80 => "UPDATE CONFIG SET value = '81' WHERE key = 'dbVersion';";
        internal static string Version81 => "UPDATE CONFIG SET value = '82' WHERE key = 'dbVersion';";
        internal static string Version82 => "UPDATE CONFIG SET value = '83' WHERE key = 'dbVersion';";
        internal static string Version83 => "UPDATE CONFIG SET value = '84' WHERE key = 'dbVersion';";
        internal static string Version84 => "UPDATE CONFIG SET value = '85' WHERE key = 'dbVersion';";
        internal static string Version85 => "UPDATE CONFIG SET value = '86' WHERE key = 'dbVersion';";
        internal static string Version86 => "UPDATE CONFIG SET value = '87' WHERE key = 'dbVersion';";
        internal static string Version87 => "UPDATE CONFIG SET value = '88' WHERE key = 'dbVersion';";
        internal static string Version88 => "UPDATE CONFIG SET value = '89' WHERE key = 'dbVersion';";
        internal static string Version89 => "UPDATE CONFIG SET value = '90' WHERE key = 'dbVersion';";
        internal static string Version90 => "UPDATE CONFIG SET value = '91' WHERE key = 'dbVersion';";
        internal static string Version91 => "UPDATE CONFIG SET value = '92' WHERE key = 'dbVersion';";
        internal static string Version92 => "UPDATE CONFIG SET value = '93' WHERE key = 'dbVersion';";
        internal static string Version93 => "UPDATE CONFIG SET value = '94' WHERE key = 'dbVersion';";
        internal static string Version94 => "UPDATE CONFIG SET value = '95' WHERE key = 'dbVersion';";
        internal static string Version95 => "UPDATE CONFIG SET value = '96' WHERE key = 'dbVersion';";
        internal static string Version96 => "UPDATE CONFIG SET value = '97' WHERE key = 'dbVersion';";
        internal static string Version97 => "UPDATE CONFIG SET value = '98' WHERE key = 'dbVersion';";
        internal static string Version98 => "UPDATE CONFIG SET value = '99' WHERE key = 'dbVersion';";
        internal static string Version99 => "UPDATE CONFIG SET value = '100' WHERE key = 'dbVersion';";
        internal static string Version100 => "UPDATE CONFIG SET value = '101' WHERE key = 'dbVersion';";
        internal static string Version101 => "UPDATE CONFIG SET value = '102' WHERE key = 'dbVersion';";
        internal static string Version102 => "UPDATE CONFIG SET value = '103' WHERE key = 'dbVersion';";
        internal static string Version103 => "UPDATE CONFIG SET value = '104' WHERE key = 'dbVersion';";
        internal static string Version104 => "UPDATE CONFIG SET value = '105' WHERE key = 'dbVersion';";
        internal static string Version105 => "UPDATE CONFIG SET value = '106' WHERE key = 'dbVersion';";
        internal static string Version106 => "UPDATE CONFIG SET value = '107' WHERE key = 'dbVersion';";
        internal static string Version107 => "UPDATE CONFIG SET value = '108' WHERE key = 'dbVersion';";
        internal static string Version108 => "UPDATE CONFIG SET value = '109' WHERE key = 'dbVersion';";
        internal static string Version109 => "UPDATE CONFIG SET value = '110' WHERE key = 'dbVersion';";
        /// <summary>
        /// Version110 is the last step, so 111 is the newest version and the structure
        /// terminaldb.sql must build. A further step would be Version111 setting '112', with the
        /// template script brought to that structure.
        /// </summary>
        internal static string Version110 => "UPDATE CONFIG SET value = '111' WHERE key = 'dbVersion';";
    }
}
