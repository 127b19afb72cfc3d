/*
 * Keeps radio power values as one shared value plus per-antenna-port overrides held in a list.
 * GetRadioPower returns a port's override when one exists and otherwise the shared value;
 * SetRadioPower with port -1 changes only the shared value and leaves the overrides untouched.
 */
using System.Collections.Generic;
using System.Linq;

namespace BriraVo
{
    public class RadioPowerHandler
    {
        /// <summary>
        /// Used for port -1 and for any port without an entry; starts at 0.
        /// </summary>
        int commonPowerValue = 0;

        List<RadioPowerData> radioPowerDataList = new List<RadioPowerData>();
        public int GetRadioPower(int antennaPort = -1)
        {
            ///The common value is returned by default
            int powerValue = this.commonPowerValue;


            if (antennaPort != -1 && this.radioPowerDataList != null)
            {
                // The first match is the only one, because SetRadioPower never adds a second entry
                // for a port. For example, after SetRadioPower(30, 2), port 2 reads 30 and port 3
                // reads the shared value.
                var radioPowerData = this.radioPowerDataList.FirstOrDefault(portData => portData.antenna == antennaPort);
                if (radioPowerData != null)
                {
                    powerValue = radioPowerData.powerValue;

                }
            }

            return powerValue;

        }

        public void SetRadioPower(int radioPower, int antennaPort = -1)
        {
            if (antennaPort == -1) ///We are setting the default powerValue
            {
                this.commonPowerValue = radioPower;
                return;
            }
            else if (this.radioPowerDataList != null)
            {
                RadioPowerData radioPowerData = this.radioPowerDataList.FirstOrDefault(portData => portData.antenna == antennaPort);

                if (radioPowerData != null) ///Already present, just update it
                {
                    // Updating in place keeps at most one entry per port.
                    radioPowerData.powerValue = radioPower;
                }
                else ///Add a new entry
                {
                    radioPowerData = new RadioPowerData(radioPower, antennaPort);
                    if (radioPowerData != null)
                    {
                        this.radioPowerDataList.Add(radioPowerData);
                    }
                }
            }

        }


        /**
        *   Radio power for a given port
        */
        public class RadioPowerData
        {
            public int antenna = -1;
            public int powerValue = 0;

            public RadioPowerData(int radioPower, int antennaPort)
            {
                this.antenna = antennaPort;
                this.powerValue = radioPower;
            }
        };

    }
}
