/*
 * Loads pick-up definitions from embedded XML resources and attaches each one's texture from the
 * txtrPickUps content folder. The static properties call LoadPickUp with a fixed resource name.
 * Nothing is cached and PickUpType is a struct, so each read parses the XML again and returns a
 * new copy, and changing one copy leaves the others as they were.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;



namespace TwinStickShooter
{
    #region Pick Up Type - Lots of Static with Load method

    public struct PickUpType
    {
        // Folder to load textures from.
        private const string TEXTURE_FOLDER = "txtrPickUps";

        // Member variables that will be loaded from the .xml file.
        public string strTexture;
        /// <summary>
        /// Not read from the XML; LoadPickUp sets it from strTexture after deserializing.
        /// </summary>
        [XmlIgnoreAttribute]
        public Texture2D txtrPickUp;
        public int Value;
        public int Count;
        public int Rarity;
        public bool Forever;

        // Static PickUp Types to use in game.
        public static PickUpType Gold
        {
            // Each read deserializes Gold.xml again, so keep the returned value if it is needed
            // more than once.
            get { return LoadPickUp("Gold"); }
        }
        public static PickUpType Health10
        {
            get { return LoadPickUp("Health10"); }
        }
        public static PickUpType ShotGun
        {
            get { return LoadPickUp("ShotGun"); }
        }
        public static PickUpType SpeedBoots
        {
            get { return LoadPickUp("SpeedBoots"); }
        }
        public static PickUpType Shield10
        {
            get { return LoadPickUp("Shield10"); }
        }
        public static PickUpType Fire
        {
            get { return LoadPickUp("Fire"); }
        }
        public static PickUpType Ice
        {
            get { return LoadPickUp("Ice"); }
        }

        // Load the PickUpType from .xml file into member variables.
        public static PickUpType LoadPickUp(string pickUpType)
        {
            PickUpType thePickUpType;

            // Serializing tool to read values from .xml file.
            XmlSerializer xmls = new XmlSerializer(typeof(PickUpType));
            // For example, LoadPickUp("Ice") reads TwinStickShooter.dataPickUps.Ice.xml.
            using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TwinStickShooter.dataPickUps." + pickUpType + ".xml"))
                thePickUpType = (PickUpType)xmls.Deserialize(stream);
            thePickUpType.txtrPickUp = GlobalStuff.Content.Load<Texture2D>(TEXTURE_FOLDER + "/" + thePickUpType.strTexture);

            return thePickUpType;
        }
    }

    #endregion
}
