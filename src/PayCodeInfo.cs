/*
 * Carries a payment-code request: park code, key, device id, pay type, an amount, the code content
 * with its length, and a device serial number. Each is a pass-through property over a private
 * field.
 */
using Newtonsoft.Json;
using System;

namespace ObviTix
{
    [Serializable()]
    public class PayCodeInfo
    {
        private string parkIdP;
        /// <summary>
        /// 停车场编码
        /// </summary>
        public string parkId
        {
            get { return parkIdP; }
            set { parkIdP = value; }
        }

        private string keyP;
        public string key
        {
            get { return keyP; }
            set { keyP = value; }
        }

        private string deviceIdP;
        public string deviceId
        {
            get { return deviceIdP; }
            set { deviceIdP = value; }
        }

        private string payTypeP;
        public string payType
        {
            get { return payTypeP; }
            set { payTypeP = value; }
        }

        /// <summary>
        /// cost is the only decimal field and defaults to 0; every other field defaults to null.
        /// </summary>
        private decimal costP;
        public decimal cost
        {
            get { return costP; }
            set { costP = value; }
        }

        /// <summary>
        /// The length is a string and is not derived from or checked against payCodeContent, so the
        /// two can disagree.
        /// </summary>
        private string payCodeLengthP;
        public string payCodeLength
        {
            get { return payCodeLengthP; }
            set { payCodeLengthP = value; }
        }

        private string payCodeContentP;
        public string payCodeContent
        {
            get { return payCodeContentP; }
            set { payCodeContentP = value; }
        }

        /// <summary>
        /// The serial number is stored as given; nothing here generates it or checks uniqueness.
        /// </summary>
        private string devicePaySerialNumberP;
        public string devicePaySerialNumber
        {
            get { return devicePaySerialNumberP; }
            set { devicePaySerialNumberP = value; }
        }
    }
}
