/*
 * Holds one ship's numeric id, code and name as a plain value object, with every property set in
 * the constructor and changeable afterwards through its setter.
 */
namespace SimulatorManager.ViewModel
{
    public class ShipDef
    {
        public ShipDef(int shipid, string shipcode, string shipname)
        {
            ShipID = shipid;
            ShipCode = shipcode;
            ShipName = shipname;
        }

        /// <summary>
        /// These defaults are replaced at construction, since the constructor assigns all three
        /// properties; a null code or name is stored as given.
        /// </summary>
        private int _shipId = int.MinValue;
        public int ShipID
        {
            get
            {
                return _shipId;
            }
            set
            {
                _shipId = value;
            }
        }

        private string _shipCode = string.Empty;
        public string ShipCode
        {
            get
            {
                return _shipCode;
            }
            set
            {
                _shipCode = value;
            }
        }

        private string _shipName = string.Empty;
        public string ShipName
        {
            get
            {
                return _shipName;
            }
            set
            {
                _shipName = value;
            }
        }
    }
}
