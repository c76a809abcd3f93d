/*
 * Holds three values behind plain get/set properties with no checks: a double stopSJ, a decimal
 * money and a string payType, each stored in its own private field.
 */
namespace ObviTix
{
    /// <summary>
    /// 停车时长、金额和支付方式
    /// </summary>
    public class ShTimeAndMoney
    {
        private double _stopSJ;
        private decimal _money;
        private string _payType;

        public double stopSJ
        {
            get { return _stopSJ; }
            set { _stopSJ = value; }
        }
        public decimal money
        {
            get { return _money; }
            set { _money = value; }
        }
        public string payType
        {
            get { return _payType; }
            set { _payType = value; }
        }
    }
}
