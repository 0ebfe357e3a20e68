namespace TwinStickShooter
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using System.Xml.Serialization;
    using System.Reflection;

    public struct PickUpType
    {
        const string TEXTURE_FOLDER = "txtrPickUps";
        public string strTexture;
        public Microsoft.Xna.Framework.Graphics.Texture2D txtrPickUp;
        public int Value;
        public int Count;
        public int Rarity;
        public bool Forever;
        //----------------------------------------------------------------------------------

        public static PickUpType Gold
        {
            get
            {
                return LoadPickUp("Gold");
            }
        }

        //----------------------------------------------------------------------------------
        public static PickUpType Health10
        {
            get
            {
                return LoadPickUp("Health10");
            }
        }

        //----------------------------------------------------------------------------------
        public static PickUpType ShotGun
        {
            get
            {
                return LoadPickUp("ShotGun");
            }
        }

        //----------------------------------------------------------------------------------
        public static PickUpType SpeedBoots
        {
            get
            {
                return LoadPickUp("SpeedBoots");
            }
        }

        //----------------------------------------------------------------------------------
        public static PickUpType Shield10
        {
            get
            {
                return LoadPickUp("Shield10");
            }
        }

        //----------------------------------------------------------------------------------
        public static PickUpType Fire
        {
            get
            {
                return LoadPickUp("Fire");
            }
        }

        //----------------------------------------------------------------------------------
        public static PickUpType Ice
        {
            get
            {
                return LoadPickUp("Ice");
            }
        }

        //----------------------------------------------------------------------------------
        public static PickUpType LoadPickUp(string pickUpType)
        {
            PickUpType newPickUp;
            // Load XML file
            XmlSerializer x = new XmlSerializer(typeof(PickUpType));
            newPickUp = (PickUpType)x.Deserialize(Assembly.GetExecutingAssembly().GetManifestResourceStream("TwinStickShooter.dataPickUps." + pickUpType + ".xml"));

            //Asign a texture to the new Pick Up
            newPickUp.txtrPickUp = GlobalStuff.Content.Load<Texture2D>(TEXTURE_FOLDER + "/" + newPickUp.strTexture);

            return newPickUp;
        }

    } 
}
