/*
 * Loads weapon and temporary-upgrade definitions from XML files embedded in the assembly, with
 * XmlSerializer filling the public fields of these structs. LoadGun then attaches the bullet
 * texture through the shared GlobalStuff.Content manager and rescales Speed to the game's frame
 * time. GlobalStuff.Content and GlobalStuff.TargetElapsedTime must therefore be set before any gun
 * is loaded, including through the Pistol property.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.IO;
using System.Xml.Serialization;

namespace TwinStickShooter
{
    public struct TemporaryUpgrade
    {
        public string Name;
        public int Duration;
        public float SpeedChange;
        public static TemporaryUpgrade LoadTempUpgrade(string TempUpgradeType)
        {
            TemporaryUpgrade temp = new TemporaryUpgrade();

            XmlSerializer serializer = new XmlSerializer(typeof(TemporaryUpgrade));
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The resource name is the default namespace, folder and file name joined by dots; a
            // name with no matching resource makes GetManifestResourceStream return null.
            using (Stream xmlStream = assembly.GetManifestResourceStream("TwinStickShooter.dataTempUpgrades." + TempUpgradeType + ".xml"))
                temp = (TemporaryUpgrade)serializer.Deserialize(xmlStream);

            return temp;
        }
    }

    public struct BulletType
    {
        public float Damage;
        public int Range;
        public float Speed;
        public int ShotTime;
        public float Spread;
        public int BulletCount;
        public string strTexture;
        const string TEXTURE_FOLDER = "txtrBullets";
        /// <summary>
        /// The texture is not stored in the XML; LoadGun fills it from strTexture after
        /// deserializing.
        /// </summary>
        [XmlIgnoreAttribute]
        public Texture2D txtrBullet;

        /// <summary>
        /// Each read calls LoadGun again and returns a new copy, so changes to one copy do not
        /// reach others.
        /// </summary>
        public static BulletType Pistol { get { return LoadGun("Pistol"); } }

        public BulletType(int BulletCount, float Damage, int Range, float Speed, int ShotTime, float Spread,
            string strTexture, Texture2D txtrBullet)
        {
            this.BulletCount = BulletCount;
            this.Damage = Damage;
            this.Range = Range;
            this.Speed = Speed;
            this.ShotTime = ShotTime;
            this.Spread = Spread;
            this.strTexture = strTexture;
            this.txtrBullet = txtrBullet;
        }

        public static BulletType LoadGun(string gunType)
        {
            BulletType temp = new BulletType();

            XmlSerializer serializer = new XmlSerializer(typeof(BulletType));
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            using (Stream xmlStream = assembly.GetManifestResourceStream("TwinStickShooter.dataGuns." + gunType + ".xml"))
                temp = (BulletType)serializer.Deserialize(xmlStream);
            temp.txtrBullet = GlobalStuff.Content.Load<Texture2D>(TEXTURE_FOLDER + "/" + temp.strTexture);
            // Integer division on the milliseconds component only: a 16 ms frame gives factor 1, a
            // 33 ms frame gives 2, and anything under 16 ms gives 0.
            temp.Speed = temp.Speed * (GlobalStuff.TargetElapsedTime.Milliseconds / 16);

            return temp;
        }
    }
}
