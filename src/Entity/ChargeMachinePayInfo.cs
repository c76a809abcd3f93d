/*
 * Groups the values of one payment record (entry record id and model, serial, plate, entry time,
 * trade number, source, station, pay type, amount and time, channel, lot and rule ids) together
 * with related objects. It only has auto-properties, so callers fill and read it directly.
 */
using RALNONO_Parking.Model;
using PakingVideo_ParkingCharge;
using System;
namespace ObviTix.Entity
{
    public class ChargeMachinePayInfo
    {
        public int modeltc_usercrdtm_in_recordID { get; set; }

        public string serial { get; set; }

        public string carCode { get; set; }

        public DateTime inTime { get; set; }

        public RALNONO_Parking.Model.tc_usercrdtm_in modeltc_usercrdtm_in { get; set; }

        public string tradeNo { get; set; }

        public string chargeSourse { get; set; }

        public ProcessRequets__PM15TcpService processRequets__PM15TcpService { get; set; }

        public string StationNo { get; set; }

        public string payType { get; set; }
        /// <summary>
        /// The amount is kept as text, unlike payTime, so callers format and parse it themselves.
        /// </summary>
        public string payMoney { get; set; }

        public DateTime payTime { get; set; }

        public ReliefOnline reliefOnline { get; set; }
        public int ChannelID { get; set; }

        public int ParkingLotID { get; set; }
        public int ChargeRuleID { get; set; }
    }

}
