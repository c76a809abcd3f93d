/*
 * Keeps one shared static list of charge rules. The list is loaded on the first GetRule or
 * GetDefaultRule call, or replaced by Init. A stay is priced by splitting it into whole 24-hour
 * days plus a remainder, each costed by GetDayCost.
 */
using System;
using System.Collections.Generic;
using RALNONO_Parking.Model;

namespace PakingVideo_ParkingCharge
{
    /// <summary>
    /// 计费：缓存 tc_chargerule 的收费规则并按规则计算停车费。
    /// 规则列：FreeMinutes 免费分钟（停车不超过此时长收 0）；FirstMinutes/FirstMoney 首段分钟与金额；
    /// UnitMinutes/UnitMoney 之后每段分钟与金额（不足一段按一段）；DayMaxMoney 每 24 小时封顶（0 不封顶）。
    /// 停车分钟数向上取整；每满 24 小时按一整天计费，余下分钟按同一规则另计。
    /// </summary>
    public static class JiSCost
    {
        private static List<tc_chargerule> ruleList;

        /// <summary>
        /// 重新读取收费规则（tc_chargerule 更新后调用）
        /// </summary>
        public static void Init()
        {
            ruleList = new RALNONO_Parking.BLL.tc_chargerule().GetModelList();
        }

        /// <summary>
        /// 按编号取收费规则，无则为 null
        /// </summary>
        public static tc_chargerule GetRule(int ChargeRuleID)
        {
            if (ruleList == null)
                Init();
            return ruleList.Find(r => r.ChargeRuleID == ChargeRuleID);
        }

        /// <summary>
        /// 默认收费规则：编号最小的规则，无规则为 null
        /// </summary>
        public static tc_chargerule GetDefaultRule()
        {
            if (ruleList == null)
                Init();
            return ruleList.Count > 0 ? ruleList[0] : null;
        }

        /// <summary>
        /// 按规则计算 inTime 到 outTime 的停车费（无规则为 0）
        /// </summary>
        public static decimal GetCost(tc_chargerule rule, DateTime inTime, DateTime outTime)
        {
            int minutes = (int)Math.Ceiling((outTime - inTime).TotalMinutes);
            if (rule == null || minutes <= rule.FreeMinutes)
                return 0;
            // Free minutes are tested once for the whole stay, not per day. Example rule:
            // FreeMinutes 15, FirstMinutes 60, FirstMoney 5, UnitMinutes 30, UnitMoney 2,
            // DayMaxMoney 20. Then 1500 minutes gives one capped day of 20 plus 60 minutes at 5,
            // total 25.
            return (minutes / 1440) * GetDayCost(rule, 1440) + GetDayCost(rule, minutes % 1440);
        }

        private static decimal GetDayCost(tc_chargerule rule, int minutes)
        {
            if (minutes <= 0)
                return 0;
            decimal cost = rule.FirstMoney;
            if (minutes > rule.FirstMinutes && rule.UnitMinutes > 0)
                cost += (minutes - rule.FirstMinutes + rule.UnitMinutes - 1) / rule.UnitMinutes * rule.UnitMoney;
            if (rule.DayMaxMoney > 0 && cost > rule.DayMaxMoney)
                cost = rule.DayMaxMoney;
            return cost;
        }
    }
}
