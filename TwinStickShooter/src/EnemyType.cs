/*
 * Reads an enemy definition from an XML resource embedded in the assembly, then adds what the XML
 * cannot carry: the texture, loaded through GlobalStuff.Content, and a speed scaled to the game's
 * target frame time. XmlSerializer skips the fields marked XmlIgnoreAttribute; LoadEnemy sets
 * txtrEnemy and leaves OnKill to the caller.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using System.Reflection;

namespace TwinStickShooter
{
    public struct EnemyType
    {
        //delegates
        public delegate void Kill();


        const string TEXTURE_FOLDER = "txtrEnemies";

        //xmlable things
        public List<string> PickUps;
        public int Experience;
        public int Rarity;
        public int RarityBonus;
        public int Health;
        public float Speed;
        public int Damage;
        public string strTexture;
        [XmlIgnoreAttribute]
        public Texture2D txtrEnemy;
        public bool Splitable;
        public string SplitType;
        public int SplitCount;
        public bool PickUpDrop;
        public string PickUp;
        public int DropFrequency;
        public int SpawnTickerMod;
        public int SpawnCount;
        public bool EndingBoss;
        public string Effect;
        public int R, G, B;
        //not xmlable
        [XmlIgnoreAttribute]
        public Kill OnKill;

        //returns the enemy
        public static EnemyType LoadEnemy(string enemyType) 
        {
            EnemyType result;
            XmlSerializer xmlSerial = new XmlSerializer(typeof(EnemyType));
            // LoadEnemy("X") reads the resource TwinStickShooter.dataEnemies.X.xml.
            using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TwinStickShooter.dataEnemies." + enemyType + ".xml"))
                result = (EnemyType)xmlSerial.Deserialize(stream);
            // strTexture from the XML names an asset inside the txtrEnemies content folder.
            result.txtrEnemy = GlobalStuff.Content.Load<Texture2D>(TEXTURE_FOLDER + "/" + result.strTexture);
            // Integer division: a 16 ms target frame gives a factor of 1, and a 33 ms one gives 2.
            result.Speed *= (GlobalStuff.TargetElapsedTime.Milliseconds / 16);
            return result;
        }
    }
}
