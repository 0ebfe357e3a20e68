/*
 * Reads an upgrade from the embedded resource TwinStickShooter.dataUpgrades.<name>.xml. Unlike the
 * enemy and pick-up loaders, it loads no texture, so strPlayerTexture stays a name for the caller
 * to load.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Reflection;
using System.Xml.Serialization;

namespace TwinStickShooter
{
    public struct Upgrade
    {
        public string Name;
        public float SpeedChange, Damage;
        public int Health;
        public List<Vector2> GunPositions;
        public string strPlayerTexture;

        public static Upgrade LoadUpgrade(string upgrade)
        {
            Upgrade result;
            XmlSerializer xmlSerial = new XmlSerializer(typeof(Upgrade));
            using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TwinStickShooter.dataUpgrades." + upgrade + ".xml"))
                result = (Upgrade)xmlSerial.Deserialize(stream);
            return result;
        }
    }
}
