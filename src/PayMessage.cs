/*
 * Holds a payment result: code content, trade number, amount as text and a serial number, plus a
 * status flag computed on each read from the two identifying fields rather than stored.
 */
namespace ObviTix
{
    public class PayMessage
    {
        #region 成员
        private string payCodeContent1;
        /// <summary>
        /// 支付码内容
        /// </summary>
        public string payCodeContent
        {
            get { return payCodeContent1; }
            set { payCodeContent1 = value; }
        }

        private string tradeNo1;

        public string tradeNo
        {
            get { return tradeNo1; }
            set { tradeNo1 = value; }
        }

        private string Money1;
     
        /// <summary>
        /// 交易金额
        /// </summary>
        public string Money
        {
            get { return Money1; }
            set { Money1 = value; }
        }

         
        private string paySerialNumber1;

        public string paySerialNumber
        {
            get { return paySerialNumber1; }
            set { paySerialNumber1 = value; }
        }
    
	 
        /// <summary>
        /// True only when payCodeContent and tradeNo are both non-null and non-empty; content "abc"
        /// with tradeNo "" gives false.
        /// </summary>
        public bool status
        { 
            get
            { 
                if (string.IsNullOrEmpty(payCodeContent) || string.IsNullOrEmpty(tradeNo))
                { 
                    return false;
                }
                return true;
            }
        }
         
        #endregion
        #region 构造函数 析构函数

        /// <summary>
        /// Code and trade number start empty, so status is false, and Money starts as "0";
        /// paySerialNumber stays null.
        /// </summary>
        public PayMessage()
        {

            this.payCodeContent = "";
            this.tradeNo = "";
            this.Money = "0";

        }
        /// <summary>
        /// Sets only the two identifying fields; Money and paySerialNumber stay null, unlike the
        /// parameterless constructor, which sets Money to "0".
        /// </summary>
        public PayMessage(string payCodeContent, string tradeNo)
        {
            this.payCodeContent = payCodeContent;
            this.tradeNo = tradeNo;
        }
        #endregion
    }
}
