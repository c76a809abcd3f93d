using System;

namespace RALNONO_Parking.Commons.USBHIDControlcs
{
    /// <summary>
    /// 语音报金额：金额转语音编号（与 RV150 语音文件同号：0-9 数字，10 萬，11 仟，12 佰，13 拾，14 元，15 角，16 分）
    /// </summary>
    public static class USBHidControlcs
    {
        /// <summary>
        /// 金额读法（壹拾贰元伍角）逐字转为语音编号，每个编号两位十六进制；0 读作零元
        /// </summary>
        public static string ReadRMBAmount(decimal amount)
        {
            string sAmount = ObviTix.Send_RV150PlayVoideMessage.getRMB(amount);
            if (sAmount == string.Empty)
                sAmount = "零元";
            string codes = "";
            foreach (char c in sAmount)
            {
                int code = "零壹贰叁肆伍陆柒捌玖萬仟佰拾元角分".IndexOf(c);
                if (code >= 0)
                    codes += code.ToString("X2");
            }
            return codes;
        }
    }
}
