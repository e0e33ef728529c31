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
        internal static byte[] terminaldb
        {
            get
            {
                string schema;
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Garvifen.Terminal.Modules.Properties.terminaldb.sql"))
                using (var reader = new StreamReader(stream))
                    schema = reader.ReadToEnd();

                var path = Path.Combine(Path.GetTempPath(), "terminaldb_" + Guid.NewGuid().ToString("N") + ".db");
                try
                {
                    using (var connection = new SQLiteConnection($"Data Source={path};Pooling=False"))
                    {
                        connection.Open();
                        using (var command = new SQLiteCommand(schema, connection))
                            command.ExecuteNonQuery();
                    }

                    return File.ReadAllBytes(path);
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        private static string VersionScript(int version)
        {
            return $"UPDATE CONFIG SET value = '{version}' WHERE key = 'dbVersion';";
        }

        internal static string Version1 => VersionScript(2);
        internal static string Version2 => VersionScript(3);
        internal static string Version3 => VersionScript(4);
        internal static string Version4 => VersionScript(5);
        internal static string Version5 => VersionScript(6);
        internal static string Version6 => VersionScript(7);
        internal static string Version7 => VersionScript(8);
        internal static string Version8 => VersionScript(9);
        internal static string Version9 => VersionScript(10);
        internal static string Version10 => VersionScript(11);
        internal static string Version11 => VersionScript(12);
        internal static string Version12 => VersionScript(13);
        internal static string Version13 => VersionScript(14);
        internal static string Version14 => VersionScript(15);
        internal static string Version15 => VersionScript(16);
        internal static string Version16 => VersionScript(17);
        internal static string Version17 => VersionScript(18);
        internal static string Version18 => VersionScript(19);
        internal static string Version19 => VersionScript(20);
        internal static string Version20 => VersionScript(21);
        internal static string Version21 => VersionScript(22);
        internal static string Version22 => VersionScript(23);
        internal static string Version23 => VersionScript(24);
        internal static string Version24 => VersionScript(25);
        internal static string Version25 => VersionScript(26);
        internal static string Version26 => VersionScript(27);
        internal static string Version27 => VersionScript(28);
        internal static string Version28 => VersionScript(29);
        internal static string Version29 => VersionScript(30);
        internal static string Version30 => VersionScript(31);
        internal static string Version31 => VersionScript(32);
        internal static string Version32 => VersionScript(33);
        internal static string Version33 => VersionScript(34);
        internal static string Version34 => VersionScript(35);
        internal static string Version35 => VersionScript(36);
        internal static string Version36 => VersionScript(37);
        internal static string Version37 => VersionScript(38);
        internal static string Version38 => VersionScript(39);
        internal static string Version39 => VersionScript(40);
        internal static string Version40 => VersionScript(41);
        internal static string Version41 => VersionScript(42);
        internal static string Version42 => VersionScript(43);
        internal static string Version43 => VersionScript(44);
        internal static string Version44 => VersionScript(45);
        internal static string Version45 => VersionScript(46);
        internal static string Version46 => VersionScript(47);
        internal static string Version47 => VersionScript(48);
        internal static string Version48 => VersionScript(49);
        internal static string Version49 => VersionScript(50);
        internal static string Version50 => VersionScript(51);
        internal static string Version51 => VersionScript(52);
        internal static string Version52 => VersionScript(53);
        internal static string Version53 => VersionScript(54);
        internal static string Version54 => VersionScript(55);
        internal static string Version55 => VersionScript(56);
        internal static string Version56 => VersionScript(57);
        internal static string Version57 => VersionScript(58);
        internal static string Version58 => VersionScript(59);
        internal static string Version59 => VersionScript(60);
        internal static string Version60 => VersionScript(61);
        internal static string Version61 => VersionScript(62);
        internal static string Version62 => VersionScript(63);
        internal static string Version63 => VersionScript(64);
        internal static string Version64 => VersionScript(65);
        internal static string Version65 => VersionScript(66);
        internal static string Version66 => VersionScript(67);
        internal static string Version67 => VersionScript(68);
        internal static string Version68 => VersionScript(69);
        internal static string Version69 => VersionScript(70);
        internal static string Version70 => VersionScript(71);
        internal static string Version71 => VersionScript(72);
        internal static string Version72 => VersionScript(73);
        internal static string Version73 => VersionScript(74);
        internal static string Version74 => VersionScript(75);
        internal static string Version75 => VersionScript(76);
        internal static string Version76 => VersionScript(77);
        internal static string Version77 => VersionScript(78);
        internal static string Version78 => VersionScript(79);
        internal static string Version79 => VersionScript(80);
        internal static string Version80 => VersionScript(81);
        internal static string Version81 => VersionScript(82);
        internal static string Version82 => VersionScript(83);
        internal static string Version83 => VersionScript(84);
        internal static string Version84 => VersionScript(85);
        internal static string Version85 => VersionScript(86);
        internal static string Version86 => VersionScript(87);
        internal static string Version87 => VersionScript(88);
        internal static string Version88 => VersionScript(89);
        internal static string Version89 => VersionScript(90);
        internal static string Version90 => VersionScript(91);
        internal static string Version91 => VersionScript(92);
        internal static string Version92 => VersionScript(93);
        internal static string Version93 => VersionScript(94);
        internal static string Version94 => VersionScript(95);
        internal static string Version95 => VersionScript(96);
        internal static string Version96 => VersionScript(97);
        internal static string Version97 => VersionScript(98);
        internal static string Version98 => VersionScript(99);
        internal static string Version99 => VersionScript(100);
        internal static string Version100 => VersionScript(101);
        internal static string Version101 => VersionScript(102);
        internal static string Version102 => VersionScript(103);
        internal static string Version103 => VersionScript(104);
        internal static string Version104 => VersionScript(105);
        internal static string Version105 => VersionScript(106);
        internal static string Version106 => VersionScript(107);
        internal static string Version107 => VersionScript(108);
        internal static string Version108 => VersionScript(109);
        internal static string Version109 => VersionScript(110);
        internal static string Version110 => VersionScript(111);
    }
}
