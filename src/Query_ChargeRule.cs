/*
 * Packs every charge rule into one lowercase hex string for handheld terminals, writing each field
 * as a fixed-width value with amounts converted to cents.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ObviTix
{
    /// <summary>
    /// 手持机查询收费规则
    /// </summary>
    public class Query_ChargeRule
    {
        /// <summary>
        /// 全部收费规则的十六进制串：02 | 规则数 1 | 每条规则：规则编号 1 | 免费分钟 2 | 首段分钟 2 | 首段金额 4（分）|
        /// 每段分钟 2 | 每段金额 4（分）| 每日封顶 4（分）| 规则名称 20（Encoding.Default，补 0）。无规则时返回空串。
        /// </summary>
        public string Get_ChargeRule()
        {
            List<RALNONO_Parking.Model.tc_chargerule> list = new RALNONO_Parking.BLL.tc_chargerule().GetModelList();
            if (list.Count == 0)
                return string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.Append("02");
            // The count fits one byte, so 256 rules would be written as 00.
            sb.Append(((byte)list.Count).ToString("x2"));
            foreach (RALNONO_Parking.Model.tc_chargerule rule in list)
            {
                sb.Append(((byte)rule.ChargeRuleID).ToString("x2"));
                sb.Append(((ushort)rule.FreeMinutes).ToString("x4"));
                sb.Append(((ushort)rule.FirstMinutes).ToString("x4"));
                // Amounts go out in cents, e.g. 5.50 becomes 550, written "00000226".
                sb.Append(((int)(rule.FirstMoney * 100)).ToString("x8"));
                sb.Append(((ushort)rule.UnitMinutes).ToString("x4"));
                sb.Append(((int)(rule.UnitMoney * 100)).ToString("x8"));
                sb.Append(((int)(rule.DayMaxMoney * 100)).ToString("x8"));
                byte[] name = new byte[20];
                // Names longer than 20 bytes are cut off.
                byte[] nameBytes = Encoding.Default.GetBytes(rule.RuleName);
                Array.Copy(nameBytes, name, Math.Min(nameBytes.Length, name.Length));
                // BitConverter's dashes are removed and the text lowercased to match the x2
                // fields.
                sb.Append(BitConverter.ToString(name).Replace("-", "").ToLower());
            }
            return sb.ToString();
        }
    }
}
