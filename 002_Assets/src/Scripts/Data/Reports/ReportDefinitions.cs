using System;
#if UNITY_EDITOR
using System.Globalization;
#endif
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data.Json;
using Data.User;
using UnityEngine;

namespace Data.Reports
{
    public class ReportDefinitions
    {
        #region Report Types

        private const int InventoryByFacilityReport = 0;
        private const int InventoryByTailReport = 1;
        private const int FacilityRankByAreaEfficiencyReport = 2;
        private const int FacilityRankByRevenueEfficiencyReport = 3;
        private const int InventoryByStatusReport = 4;
        private const int TowLogByLeadReport = 5;
        private const int EventLogAircraftReport = 6;
        private const int MovementScheduleReport = 7;
        private const int ServicesByTailByDateReport = 8;

        public class ListBoxItem
        {
            public int id { get; private set; }

            public string label { get; private set; }

            public string subLabel { get; private set; }

            public ListBoxItem(int id, string label, string subLabel)
            {
                this.id = id;
                this.label = label;
                this.subLabel = subLabel;
            }
        }

        private static ListBoxItem[] m_ReportTypes = 
        {
            new ListBoxItem(InventoryByFacilityReport, "Inventory", "by Facility"),
            new ListBoxItem(InventoryByTailReport, "Inventory", "by Tail Number"),
            new ListBoxItem(InventoryByStatusReport, "Inventory", "by Status"),
            new ListBoxItem(FacilityRankByAreaEfficiencyReport, "Facility Rank", "by Area Eff"),
            new ListBoxItem(FacilityRankByRevenueEfficiencyReport, "Facility Rank", "by Revenue Eff"),
            new ListBoxItem(TowLogByLeadReport, "Tow Log", "by Lead"),
            new ListBoxItem(EventLogAircraftReport, "Event Log", "Aircraft"),
            new ListBoxItem(MovementScheduleReport, "Movement", "Schedule"),
            new ListBoxItem(ServicesByTailByDateReport , "Services", "by Tail by Date"),
        };

        public static IEnumerable<ListBoxItem> GetReportTypes()
        {
            return m_ReportTypes;
        }

        public static ListBoxItem GetReportTypeByID(int reportTypeID)
        {
            foreach (ListBoxItem reportType in m_ReportTypes)
            {
                if (reportType.id == reportTypeID)
                {
                    return reportType;
                }
            }

            return null;
        }

        #endregion Report Types

        #region Report Contents

        public static Report GetReport(int reportTypeID, DateTime snapshotDate, ReportDetail detail = ReportDetail.Full, string filter = "")
        {
            if (detail == ReportDetail.Partial)
            {
                return GetPartialReport(reportTypeID, snapshotDate, filter);
            }
            else
            {
                return GetFullReport(reportTypeID, snapshotDate, filter);
            }
        }

        private static Report GetFullReport(int reportTypeID, DateTime snapshotDate, string filter)
        {
            Report report = null;

            switch (reportTypeID)
            {
                case InventoryByFacilityReport:
                    {
                        report = new Report("Inventory by Facility");

                        List<UserFacility> userFacilities = new List<UserFacility>(UserProfile.currentUser.userFacilities);

                        userFacilities.Sort((facility1, facility2) =>
                        {
                            return (facility1.nameA + facility1.nameB).CompareTo(facility2.nameA + facility2.nameB);
                        });

                        if (userFacilities.Count > 0)
                        {
                            foreach (UserFacility userFacility in userFacilities)
                            {
                                Report.Table reportTable = new Report.Table(userFacility.nameA + " " + userFacility.nameB, new Report.Table.Column[]
                                {
                                new Report.Table.Column("Tail", 0.21f, TextAnchor.MiddleLeft),
                                new Report.Table.Column("Facility", 0.21f, TextAnchor.MiddleLeft),
                                new Report.Table.Column("Type", 0.21f, TextAnchor.MiddleLeft),
                                new Report.Table.Column("Owner", 0.16f, TextAnchor.MiddleLeft),
                                new Report.Table.Column("Rate", 0.21f, TextAnchor.MiddleRight)
                                });

                                UserAircraft[] userAircraftInFacility = UserProfile.currentUser.GetAircraftInFacility(snapshotDate, userFacility.id);
                                if (userAircraftInFacility.Length > 0)
                                {
                                    foreach (UserAircraft userAircraft in userAircraftInFacility)
                                    {
                                        string[] reportLine = new string[]
                                        {
                                            userAircraft.tail,
                                            userFacility.nameA + " " + userFacility.nameB,
                                            userAircraft.aircraftModel.make.makeName + " " + userAircraft.aircraftModel.modelName,
                                            userAircraft.owner,
                                            userAircraft.rate.ToString("N2")
                                        };

                                        reportTable.AddRow(new Report.Table.Row(reportLine));
                                    }

                                    report.AddTable(reportTable);
                                }
                            }                            
                        }
                    }
                    break;

                case InventoryByTailReport:
                    {
                        report = new Report("Inventory by Tail Number");

                        Report.Table reportTable = new Report.Table(new Report.Table.Column[]
                        {
                        new Report.Table.Column("Tail", 0.21f, TextAnchor.MiddleLeft),
                        new Report.Table.Column("Facility", 0.21f, TextAnchor.MiddleLeft),
                        new Report.Table.Column("Type", 0.21f, TextAnchor.MiddleLeft),
                        new Report.Table.Column("Owner", 0.21f, TextAnchor.MiddleLeft),
                        new Report.Table.Column("Rate", 0.16f, TextAnchor.MiddleRight)
                        });

                        List<UserAircraft> userAircraftSortedByTail = new List<UserAircraft>(UserProfile.currentUser.userAircraft);

                        userAircraftSortedByTail.Sort((a1, a2) =>
                        {
                            return a1.tail.CompareTo(a2.tail);
                        });

                        if (userAircraftSortedByTail.Count > 0)
                        {
                            
                            foreach (UserAircraft userAircraft in userAircraftSortedByTail)
                            {
                                uint facilityID = userAircraft.GetFacilityID(snapshotDate);
                                if (facilityID != 0)
                                {
                                    UserFacility userFacility = UserProfile.currentUser.GetUserFacilityByID(facilityID);
                                    if (userFacility != null)
                                    {
                                        string[] reportLine = new string[]
                                        {
                                            userAircraft.tail,
                                            userFacility.nameA + " " + userFacility.nameB,
                                            userAircraft.aircraftModel.make.makeName + " " + userAircraft.aircraftModel.modelName,
                                            userAircraft.owner,
                                            userAircraft.rate.ToString("N2")
                                        };

                                        reportTable.AddRow(new Report.Table.Row(reportLine));
                                    }
                                }
                            }

                            report.AddTable(reportTable);
                        }
                    }
                    break;

                case FacilityRankByAreaEfficiencyReport:
                    {
                        report = new Report("Facility Rank by Area Efficiency");

                        Report.Table reportTable = new Report.Table(new Report.Table.Column[]
                        {
                        new Report.Table.Column("Name", 0.21f, TextAnchor.MiddleLeft),
                        new Report.Table.Column("Total Area", 0.21f, TextAnchor.MiddleRight),
                        new Report.Table.Column("Used Area", 0.21f, TextAnchor.MiddleRight),
                        new Report.Table.Column("Rate", 0.21f, TextAnchor.MiddleRight),
                        new Report.Table.Column("Area Efficiency", 0.16f, TextAnchor.MiddleRight)
                        });

                        List<UserFacility> userFacilitiesSortedByAreaEff = new List<UserFacility>(UserProfile.currentUser.userFacilities);
                        userFacilitiesSortedByAreaEff.Sort((facility1, facility2) =>
                        {
                            return facility2.GetAreaEfficiency(snapshotDate).CompareTo(facility1.GetAreaEfficiency(snapshotDate));
                        });

                        if (userFacilitiesSortedByAreaEff.Count > 0)
                        {
                            List<string[]> reportLines = new List<string[]>();
                            foreach (UserFacility userFacility in userFacilitiesSortedByAreaEff)
                            {
                                string[] reportLine = new string[]
                                {
                                    userFacility.nameA + " " + userFacility.nameB,
                                    UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(userFacility.GetArea()).ToString("N0"),
                                    UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(userFacility.GetUsedArea(snapshotDate)).ToString("N0"),
                                    userFacility.rate.ToString("N2"),
                                    userFacility.GetAreaEfficiency(snapshotDate).ToString("N1") + "%"
                                };

                                reportLines.Add(reportLine);
                            }

                            int reportLinesIndex;
                            for (reportLinesIndex = 0; reportLinesIndex < reportLines.Count; reportLinesIndex++)
                            {
                                reportTable.AddRow(new Report.Table.Row(reportLines[reportLinesIndex]));
                            }

                            report.AddTable(reportTable);
                        }
                    }
                    break;

                case FacilityRankByRevenueEfficiencyReport:
                    {
                        report = new Report("Facility Rank by Revenue Efficiency");

                        Report.Table reportTable = new Report.Table(new Report.Table.Column[]
                        {
                        new Report.Table.Column("Name", 0.21f, TextAnchor.MiddleLeft),
                        new Report.Table.Column("Projected Revenue", 0.21f, TextAnchor.MiddleRight),
                        new Report.Table.Column("Actual Revenue", 0.21f, TextAnchor.MiddleRight),
                        new Report.Table.Column("Rate", 0.21f, TextAnchor.MiddleRight),
                        new Report.Table.Column("Revenue Efficiency", 0.16f, TextAnchor.MiddleRight)
                        });

                        List<UserFacility> userFacilitiesSortedByRevEff = new List<UserFacility>(UserProfile.currentUser.userFacilities);
                        userFacilitiesSortedByRevEff.Sort((facility1, facility2) =>
                        {
                            return facility2.GetRevenueEfficiency(snapshotDate).CompareTo(facility1.GetRevenueEfficiency(snapshotDate));
                        });

                        if (userFacilitiesSortedByRevEff.Count > 0)
                        {
                            List<string[]> reportLines = new List<string[]>();
                            foreach (UserFacility userFacility in userFacilitiesSortedByRevEff)
                            {
                                string[] reportLine = new string[]
                                {
                                    userFacility.nameA + " " + userFacility.nameB,
                                    userFacility.GetProjectedRevenue().ToString("N0"),
                                    userFacility.GetTotalRevenue(snapshotDate).ToString("N0"),
                                    userFacility.rate.ToString("N2"),
                                    userFacility.GetRevenueEfficiency(snapshotDate).ToString("N1") + "%"
                                };

                                reportLines.Add(reportLine);
                            }

                            int reportLinesIndex;
                            for (reportLinesIndex = 0; reportLinesIndex < reportLines.Count; reportLinesIndex++)
                            {
                                reportTable.AddRow(new Report.Table.Row(reportLines[reportLinesIndex]));
                            }

                            report.AddTable(reportTable);
                        }
                    }
                    break;
                case InventoryByStatusReport:
                    {
                        report = new Report("Inventory by Status");


                        List<string> statusList = new List<string>(UserProfile.currentUser.userPrefs.statusCategories.Select(sc => sc.statusName));


                        if (statusList.Count > 0 && UserProfile.currentUser.userAircraft.Count > 0)
                        {
                            for (int i = 0; i < statusList.Count; i++)
                            {
                                Report.Table reportTable = new Report.Table(statusList[i], new Report.Table.Column[]
                                {
                                    new Report.Table.Column("Tail", 0.15f, TextAnchor.MiddleLeft),
                                    new Report.Table.Column("Facility", 0.30f, TextAnchor.MiddleLeft),
                                    new Report.Table.Column("Type", 0.25f, TextAnchor.MiddleLeft),
                                    new Report.Table.Column("Size (sqft)", 0.12f, TextAnchor.MiddleRight),
                                    new Report.Table.Column("Rate", 0.16f, TextAnchor.MiddleRight)
                                });


                                UserAircraft[] userAircraftForStatus = UserProfile.currentUser.GetAircraftForStatus(i);
                                if (userAircraftForStatus.Length > 0)
                                {
                                    foreach (UserAircraft userAircraft in userAircraftForStatus)
                                    {
                                        float area  = userAircraft.aircraftModel.wingspan * userAircraft.aircraftModel.bodyLength;
                                        
                                        string facilityName;
                                        uint facilityID = userAircraft.GetFacilityID(snapshotDate);
                                        UserFacility userFacility = UserProfile.currentUser.GetUserFacilityByID(facilityID);

                                        if (userFacility != null)
                                        {
                                            facilityName = userFacility.nameA + " " + userFacility.nameB;
                                        }
                                        else
                                        {
                                            facilityName = "UNASSIGNED";
                                        }
                                        string[] reportLine = new string[]
                                        {
                                        userAircraft.tail,
                                        facilityName,
                                        userAircraft.aircraftModel.make.makeName + " " + userAircraft.aircraftModel.modelName,
                                        area.ToString("#,##0"),
                                        userAircraft.rate.ToString("N2")
                                        };

                                        reportTable.AddRow(new Report.Table.Row(reportLine));
                                    }

                                    report.AddTable(reportTable);
                                }
                            }
                            
                        }
                    }
                    break;

                case TowLogByLeadReport:
                    {

                        report = new Report("Tow Log by Lead");

                        Report.Table reportTable = new Report.Table(new Report.Table.Column[]
                        {
                            new Report.Table.Column("Lead", .15f, TextAnchor.MiddleLeft),
                            new Report.Table.Column("Start", .15f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("Stop", .15f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("Duration", .15f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("Tail", .10f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("Make", .15f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("Model", .15f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("Equip", .15f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("Origin", .15f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("Destination", .15f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("Walkers", .065f, TextAnchor.MiddleRight),
                            new Report.Table.Column("Pins/Links/Damage/Pictures/Walk/Agree", .090f, TextAnchor.MiddleRight)
                        });

                        List<TowLogRecord> towLogRecordsSortByLead = new List<TowLogRecord>(UserProfile.currentUser.towRecords);
                        towLogRecordsSortByLead.Sort((a, b) =>
                        {
                            return a.lead.CompareTo(b.lead);
                        });

                        if (towLogRecordsSortByLead.Count > 0)
                        {
                            foreach (TowLogRecord towLogRecord in towLogRecordsSortByLead)
                            {
                                string[] reportLine = new string[]
                                {
                                    towLogRecord.lead,
                                    towLogRecord.startTime.ToString("yyyy-MM-dd HH:mm"),
                                    towLogRecord.endTime.ToString("yyyy-MM-dd HH:mm"),
                                    towLogRecord.duration.ToString("hh\\:mm\\:ss"),
                                    towLogRecord.tail,
                                    towLogRecord.make,
                                    towLogRecord.model,
                                    towLogRecord.equipment,
                                    towLogRecord.origin,
                                    towLogRecord.destination,
                                    towLogRecord.walker1 + "/" + towLogRecord.walker2 + "/" + towLogRecord.walker3 + "/" + towLogRecord.walker4,
                                    (towLogRecord.check1 ? "Y" : "N") + "/" + (towLogRecord.check2 ? "Y" : "N") + "/" + (towLogRecord.damage ? "Y" : "N") + "/" + (towLogRecord.pictures ? "Y" : "N") + "/" + (towLogRecord.check3 ? "Y" : "N") + "/" + (towLogRecord.statement ? "Y" : "N")
                                };

                                reportTable.AddRow(new Report.Table.Row(reportLine));
                            }

                            report.AddTable(reportTable);

                            Report.Table leadTotals = new Report.Table(new Report.Table.Column[]
                            {
                                new Report.Table.Column("Lead", .15f, TextAnchor.MiddleLeft),
                                new Report.Table.Column("Stop", .2f, TextAnchor.MiddleCenter),
                                new Report.Table.Column("Total Time", .25f, TextAnchor.MiddleCenter),
                                new Report.Table.Column("Avg Time", .25f, TextAnchor.MiddleCenter),
                                new Report.Table.Column("Tow Count", .15f, TextAnchor.MiddleCenter)
                            });
                            leadTotals.showColumns = true;

                            string CurrentLead = null;

                            foreach (var record in towLogRecordsSortByLead)
                            {

                                if (record.lead != CurrentLead)
                                {
                                    CurrentLead = record.lead;

                                    int towCount = 0;
                                    TimeSpan totalTime = default(TimeSpan);

                                    DateTime LastEndTime = record.endTime;

                                    var LeadRecords = towLogRecordsSortByLead.Where(r => r.lead == record.lead);

                                    foreach (var r in LeadRecords)
                                    {
                                        towCount++;
                                        totalTime = totalTime + r.duration;

                                        if (r.endTime > LastEndTime)
                                        {
                                            LastEndTime = r.endTime;
                                        }
                                    }

                                    TimeSpan avgTime = TimeSpan.FromSeconds(totalTime.TotalSeconds / towCount);

                                    string[] leadTotalsLine = new string[]
                                    {
                                        record.lead,
                                        LastEndTime.ToString("yyyy-MM-dd HH:mm"),
                                        ((int)totalTime.TotalHours).ToString("00") + totalTime.ToString("\\:mm\\:ss"),
                                        avgTime.ToString("hh\\:mm\\:ss"),
                                        towCount.ToString(),
                                    };

                                    leadTotals.AddRow(new Report.Table.Row(leadTotalsLine));
                                }
                            }

                            report.AddTable(leadTotals);

                            Report.Table Summary = new Report.Table(new Report.Table.Column[]
                            {
                            new Report.Table.Column("", .15f, TextAnchor.MiddleLeft),
                            new Report.Table.Column("Stop", .2f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("Total Time", .25f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("Avg Time", .25f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("Tow Count", .15f, TextAnchor.MiddleCenter)
                            });
                            Summary.showColumns = true;

                            TimeSpan totalTowTime = default(TimeSpan);
                            DateTime lastEndTime = DateTime.MinValue;
                            foreach (TowLogRecord towLogRecord in towLogRecordsSortByLead)
                            {
                                totalTowTime = totalTowTime + towLogRecord.duration;

                                if (towLogRecord.endTime > lastEndTime)
                                {
                                    lastEndTime = towLogRecord.endTime;
                                }
                            }

                            TimeSpan averageTowTime = TimeSpan.FromSeconds(totalTowTime.TotalSeconds / towLogRecordsSortByLead.Count);

                            Summary.AddRow(new Report.Table.Row(new string[]
                            {
                            "",
                            lastEndTime.ToString("yyyy-MM-dd HH:mm"),
                            ((int)totalTowTime.TotalHours).ToString("00") + totalTowTime.ToString("\\:mm\\:ss"),
                            averageTowTime.ToString("hh\\:mm\\:ss"),
                            towLogRecordsSortByLead.Count.ToString(),
                            }));

                            report.AddTable(Summary);
                        }
                    }

                    break;

                case EventLogAircraftReport:
                    {
                        report = new Report("Event Log");

                        List<AircraftEventRecord> aircraftEventRecords = new List<AircraftEventRecord>(UserProfile.currentUser.aircraftEventRecords);

                        if (!string.IsNullOrEmpty(filter))
                        {
                            aircraftEventRecords.RemoveAll(r => { return !r.AircraftTail.Contains(filter); });

                        }

                        aircraftEventRecords = aircraftEventRecords.OrderBy(r => r.AircraftTail).ThenBy(r => r.ActionDateTime).ThenBy(r => r.Id).ToList();

                        if (aircraftEventRecords.Count > 0)
                        {

                            Report.Table reportTable = null;
                            string currentTail = null;

                            bool ReportTableByTail = true;

                            if (!ReportTableByTail)
                            {
                                reportTable = new Report.Table(new Report.Table.Column[]{
                            new Report.Table.Column("Time", 0.20f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("Event Type", 0.20f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("Facility", 0.35f, TextAnchor.MiddleCenter),
                            new Report.Table.Column("User", 0.25f, TextAnchor.MiddleCenter)
                        });
                            }

                            foreach (AircraftEventRecord aircraftEventRecord in aircraftEventRecords)
                            {
                                if (aircraftEventRecord.AircraftTail != currentTail)
                                {
                                    currentTail = aircraftEventRecord.AircraftTail;

                                    if (ReportTableByTail)
                                    {
                                        if (reportTable != null)
                                        {
                                            report.AddTable(reportTable);
                                        }

                                        reportTable = new Report.Table(aircraftEventRecord.AircraftTail, new Report.Table.Column[]
                                        {
                                        new Report.Table.Column("Time", 0.20f, TextAnchor.MiddleCenter),
                                        new Report.Table.Column("Event Type", 0.20f, TextAnchor.MiddleCenter),
                                        new Report.Table.Column("Facility", 0.35f, TextAnchor.MiddleCenter),
                                        new Report.Table.Column("User", 0.25f, TextAnchor.MiddleCenter)
                                        });
                                    }
                                    else
                                    {
                                        reportTable.AddRow(new Report.Table.Row(new string[]
                                        {
                                        aircraftEventRecord.AircraftTail,
                                        "", "", ""
                                        }));
                                    }
                                }

                                string[] reportLine = new string[]
                                {
                                aircraftEventRecord.ActionDateTime.ToString("yyyy-MM-dd HH:mm"),
                                aircraftEventRecord.GetActionTypeString(),
                                aircraftEventRecord.FacilityName,
                                aircraftEventRecord.UserName
                                };

                                reportTable.AddRow(new Report.Table.Row(reportLine));
                            }

                            if (reportTable != null)
                            {
                                report.AddTable(reportTable);
                            }
                        }
                    }
                    break;

                case MovementScheduleReport:
                    {
                        report = new Report("Movement Schedule");

                        List<MovementScheduleRow> movementScheduleRows = new List<MovementScheduleRow>();

                        foreach (UserAircraft userAircraft in UserProfile.currentUser.userAircraft)
                        {
                            foreach (UserEntitySnapshot snapshot in userAircraft.Snapshots)
                            {
                                if (snapshot.TimeIn.HasValue && snapshot.TimeOut.HasValue) // Both
                                {
                                    UserEntitySnapshot priorSnapshot = userAircraft.GetSnapshot(snapshot.date.AddDays(-1));
                                    if (priorSnapshot.FacilityID > 0)
                                    {
                                        movementScheduleRows.Add(new MovementScheduleRow(userAircraft, snapshot.date, priorSnapshot.FacilityID, null, snapshot.TimeOut));
                                    }

                                    if (snapshot.FacilityID > 0)
                                    {
                                        movementScheduleRows.Add(new MovementScheduleRow(userAircraft, snapshot.date, snapshot.FacilityID, snapshot.TimeIn, null));
                                    }
                                }
                                else if (!snapshot.TimeIn.HasValue && snapshot.TimeOut.HasValue) // Only Move Out
                                {
                                    var priorSnapshot = userAircraft.GetSnapshot(snapshot.date.AddDays(-1));
                                    if (priorSnapshot.FacilityID > 0)
                                    {
                                        movementScheduleRows.Add(new MovementScheduleRow(userAircraft, snapshot.date, priorSnapshot.FacilityID, snapshot.TimeIn, snapshot.TimeOut));
                                    }
                                }
                                else if (snapshot.TimeIn.HasValue || snapshot.TimeOut.HasValue) // Only Move In
                                {
                                    movementScheduleRows.Add(new MovementScheduleRow(userAircraft, snapshot.date, snapshot.FacilityID, snapshot.TimeIn, snapshot.TimeOut));
                                }
                            }
                        }

                        // filter when matching tail
                        if (movementScheduleRows.Any(r => r.Aircraft.tail == filter))
                        {
                            movementScheduleRows.RemoveAll(r => r.Aircraft.tail != filter);
                        }
                        else
                        // filter relative to date
                        {
                            DateTime filterDate;
                            if (DateTime.TryParseExact(filter, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out filterDate))
                            {
                                movementScheduleRows.RemoveAll(r => r.Date < filterDate);
                            }
                            else
                            {
                                movementScheduleRows.RemoveAll(r => r.Date < DateTime.Today);
                            }
                        }

                        movementScheduleRows = movementScheduleRows.OrderBy(r => r.Date).ThenBy(s => s.TimeOut.HasValue ? s.TimeOut : s.TimeIn).ToList();

                        if (movementScheduleRows.Count > 0)
                        {
                            Report.Table reportTable = null;
                            DateTime currentDate = DateTime.MinValue;
                            foreach (MovementScheduleRow moveSchedRow in movementScheduleRows)
                            {
                                if (moveSchedRow.Date != currentDate)
                                {
                                    currentDate = moveSchedRow.Date;

                                    if (reportTable != null)
                                    {
                                        report.AddTable(reportTable);
                                    }

                                    reportTable = new Report.Table(currentDate.ToString("yyyy-MM-dd"), new Report.Table.Column[]{
                                    new Report.Table.Column("Date", 0.21f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("Time", 0.21f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("Tail", 0.21f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("Movement", 0.21f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("Facility", 0.16f, TextAnchor.MiddleCenter)
                                });
                                }

                                UserFacility userFacility = UserProfile.currentUser.GetUserFacilityByID(moveSchedRow.FacilityID);

                                string[] reportLine = new string[]
                                {
                                moveSchedRow.Date.ToString("yyyy-MM-dd"),
                                (moveSchedRow.TimeIn != null ? moveSchedRow.TimeIn.Value : moveSchedRow.TimeOut.Value).ToString("HH:mm"),
                                moveSchedRow.Aircraft.tail,
                                (moveSchedRow.TimeIn != null ? "In" : "Out"),
                                userFacility != null ? userFacility.nameA + " " + userFacility.nameB : "N/A"
                                };

                                reportTable.AddRow(new Report.Table.Row(reportLine));
                            }

                            if (reportTable != null)
                            {
                                report.AddTable(reportTable);
                            }
                        }
                    }
                    break;

                case ServicesByTailByDateReport:
                    {
                        report = new Report("Services by Tail by Date");

                        List<UserFacility> userFacilitiesSortedByName = new List<UserFacility>(UserProfile.currentUser.userFacilities);
                        userFacilitiesSortedByName.Sort((facility1, facility2) =>
                        {
                            return (facility1.nameA + facility1.nameB).CompareTo(facility2.nameA + facility2.nameB);
                        });

                        if (userFacilitiesSortedByName.Count > 0)
                        {
                            foreach (UserFacility userFacility in userFacilitiesSortedByName)
                            {
                                Report.Table reportTable = new Report.Table(userFacility.nameA + " " + userFacility.nameB, new Report.Table.Column[]
                                {
                                    new Report.Table.Column("Date", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("Tail", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("FUEL", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("GRND", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("CABN", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("FOOD", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("GPU", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("MTC", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("CLNG", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("TBD", 0.10f, TextAnchor.MiddleCenter)
                                });

                                UserAircraft[] userAircraftInFacility = UserProfile.currentUser.GetAircraftInFacility(snapshotDate, userFacility.id);
                                if (userAircraftInFacility.Length > 0)
                                {
                                    foreach (UserAircraft userAircraft in userAircraftInFacility)
                                    {
                                        uint facilityID = userAircraft.GetFacilityID(DateTime.Now);
                                        string[] reportLine = new string[]
                                        {
                                            System.DateTime.Now.ToString(),
                                            userAircraft.tail,
                                            "X",
                                            "X",
                                            "X",
                                            "X",
                                            "X",
                                            "X",
                                            "X",
                                            "X"
                                        };

                                        reportTable.AddRow(new Report.Table.Row(reportLine));
                                    }
                                    report.AddTable(reportTable);
                                }

                                
                            }
                        }
                    }
                    break;
                case 9: //Test
                    {

                        report = new Report("Test Report");


                        List<string> statusList = new List<string>(UserProfile.currentUser.userPrefs.statusCategories.Select(sc => sc.statusName));


                        if (statusList.Count > 0 && UserProfile.currentUser.userAircraft.Count > 0)
                        {
                            for (int i = 0; i < statusList.Count; i++)
                            {
                                Report.Table reportTable = new Report.Table(statusList[i], new Report.Table.Column[]
                                {
                                    new Report.Table.Column("Tail", 0.20f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("FUEL", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("GRND", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("CABN", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("FOOD", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("GPU", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("MTC", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("CLNG", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("TBD", 0.10f, TextAnchor.MiddleCenter)
                                });


                                UserAircraft[] userAircraftForStatus = UserProfile.currentUser.GetAircraftForStatus(i);
                                if (userAircraftForStatus.Length > 0)
                                {
                                    foreach (UserAircraft userAircraft in userAircraftForStatus)
                                    {
                                        float area  = userAircraft.aircraftModel.wingspan * userAircraft.aircraftModel.bodyLength;
                                        
                                        string facilityName;
                                        uint facilityID = userAircraft.GetFacilityID(DateTime.Now);
                                        UserFacility userFacility = UserProfile.currentUser.GetUserFacilityByID(facilityID);

                                        if (userFacility != null)
                                        {
                                            facilityName = userFacility.nameA + " " + userFacility.nameB;
                                        }
                                        string[] reportLine = new string[]
                                        {
                                        "N12345",
                                        "X",
                                        "X",
                                        "X",
                                        "X",
                                        "X",
                                        "X",
                                        "X",
                                        "X"
                                        };

                                        reportTable.AddRow(new Report.Table.Row(reportLine));
                                    }

                                    report.AddTable(reportTable);
                                }
                            }
                            
                        }



                        
                    }

                    break;

                case 10: //Test
                    {

                        report = new Report("Test Report");


                        List<string> statusList = new List<string>(UserProfile.currentUser.userPrefs.statusCategories.Select(sc => sc.statusName));


                        if (statusList.Count > 0 && UserProfile.currentUser.userAircraft.Count > 0)
                        {
                            for (int i = 0; i < statusList.Count; i++)
                            {
                                Report.Table reportTable = new Report.Table(statusList[i], new Report.Table.Column[]
                                {
                                    new Report.Table.Column("Tail", 0.20f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("FUEL", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("GRND", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("CABN", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("FOOD", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("GPU", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("MTC", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("CLNG", 0.10f, TextAnchor.MiddleCenter),
                                    new Report.Table.Column("TBD", 0.10f, TextAnchor.MiddleCenter)
                                });


                                UserAircraft[] userAircraftForStatus = UserProfile.currentUser.GetAircraftForStatus(i);
                                if (userAircraftForStatus.Length > 0)
                                {
                                    foreach (UserAircraft userAircraft in userAircraftForStatus)
                                    {
                                        float area  = userAircraft.aircraftModel.wingspan * userAircraft.aircraftModel.bodyLength;
                                        
                                        string facilityName;
                                        uint facilityID = userAircraft.GetFacilityID(DateTime.Now);
                                        UserFacility userFacility = UserProfile.currentUser.GetUserFacilityByID(facilityID);

                                        if (userFacility != null)
                                        {
                                            facilityName = userFacility.nameA + " " + userFacility.nameB;
                                        }
                                        string[] reportLine = new string[]
                                        {
                                        "N12345",
                                        "X",
                                        "X",
                                        "X",
                                        "X",
                                        "X",
                                        "X",
                                        "X",
                                        "X"
                                        };

                                        reportTable.AddRow(new Report.Table.Row(reportLine));
                                    }

                                    report.AddTable(reportTable);
                                }
                            }
                            
                        }



                        
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException("reportIndex");
            }

            return report;
        }


        private static Report GetPartialReport(int reportTypeID, DateTime snapshotDate, string filter)
        {
            Report report = null;

            // change to partial report when type towlog
            if (reportTypeID == TowLogByLeadReport)
            {
                report = new Report("Tow Log by Lead");

                Report.Table reportTable = new Report.Table(new Report.Table.Column[]
                {
                new Report.Table.Column("Lead", .15f, TextAnchor.MiddleLeft),
                new Report.Table.Column("Start/Stop", .15f, TextAnchor.MiddleCenter),
                new Report.Table.Column("Duration", .15f, TextAnchor.MiddleCenter),
                new Report.Table.Column("Tail", .10f, TextAnchor.MiddleCenter),
                new Report.Table.Column("Type", .15f, TextAnchor.MiddleCenter),
                new Report.Table.Column("Equip", .15f, TextAnchor.MiddleCenter),
                new Report.Table.Column("Orig/Dest", .15f, TextAnchor.MiddleCenter)
                });

                List<TowLogRecord> towLogRecordsSortByLead = new List<TowLogRecord>(UserProfile.currentUser.towRecords);
                towLogRecordsSortByLead.Sort((a, b) =>
                {
                    return a.lead.CompareTo(b.lead);
                });

                if (towLogRecordsSortByLead.Count > 0)
                {
                    foreach (TowLogRecord towLogRecord in towLogRecordsSortByLead)
                    {
                        string[] reportLine = new string[]
                        {
                                towLogRecord.lead,
                                towLogRecord.startTime.ToString("yyyy-MM-dd HH:mm"),
                                towLogRecord.duration.ToString("hh\\:mm\\:ss"),
                                towLogRecord.tail,
                                towLogRecord.make,
                                towLogRecord.equipment,
                                towLogRecord.origin
                        };

                        reportTable.AddRow(new Report.Table.Row(reportLine));

                        string[] reportLine2 = new string[]
                        {
                            "",
                            towLogRecord.endTime.ToString("yyyy-MM-dd HH:mm"),
                            "",
                            "",
                            towLogRecord.model,
                            "",
                            towLogRecord.destination,
                        };

                        reportTable.AddRow(new Report.Table.Row(reportLine2));
                    }

                    report.AddTable(reportTable);

                    Report.Table leadTotals = new Report.Table(new Report.Table.Column[]
                    {
                        new Report.Table.Column("Lead", .15f, TextAnchor.MiddleLeft),
                        new Report.Table.Column("Stop", .2f, TextAnchor.MiddleCenter),
                        new Report.Table.Column("Total Time", .25f, TextAnchor.MiddleCenter),
                        new Report.Table.Column("Avg Time", .25f, TextAnchor.MiddleCenter),
                        new Report.Table.Column("Tow Count", .15f, TextAnchor.MiddleCenter)
                    });
                    leadTotals.showColumns = true;

                    string CurrentLead = null;

                    foreach (var record in towLogRecordsSortByLead)
                    {

                        if (record.lead != CurrentLead)
                        {
                            CurrentLead = record.lead;

                            int towCount = 0;
                            TimeSpan totalTime = default(System.TimeSpan);
                            DateTime LastEndTime = record.endTime;

                            var LeadRecords = towLogRecordsSortByLead.Where(r => r.lead == record.lead);

                            foreach (var r in LeadRecords)
                            {
                                towCount++;
                                totalTime = totalTime + r.duration;

                                if (r.endTime > LastEndTime)
                                {
                                    LastEndTime = r.endTime;
                                }
                            }

                            TimeSpan avgTime = TimeSpan.FromSeconds(totalTime.TotalSeconds / towCount);

                            string[] leadTotalsLine = new string[]
                            {
                                record.lead,
                                LastEndTime.ToString("yyyy-MM-dd HH:mm"),
                                ((int)totalTime.TotalHours).ToString("00") + totalTime.ToString("\\:mm\\:ss"),
                                avgTime.ToString("hh\\:mm\\:ss"),
                                towCount.ToString(),
                            };

                            leadTotals.AddRow(new Report.Table.Row(leadTotalsLine));
                        }
                    }

                    report.AddTable(leadTotals);

                    Report.Table Summary = new Report.Table(new Report.Table.Column[]
                    {
                        new Report.Table.Column("", .15f, TextAnchor.MiddleLeft),
                        new Report.Table.Column("Stop", .2f, TextAnchor.MiddleCenter),
                        new Report.Table.Column("Total Time", .25f, TextAnchor.MiddleCenter),
                        new Report.Table.Column("Avg Time", .25f, TextAnchor.MiddleCenter),
                        new Report.Table.Column("Tow Count", .15f, TextAnchor.MiddleCenter)
                    });
                    Summary.showColumns = true;

                    TimeSpan totalTowTime = default(TimeSpan);
                    DateTime lastEndTime = DateTime.MinValue;
                    foreach (TowLogRecord towLogRecord in towLogRecordsSortByLead)
                    {
                        totalTowTime = totalTowTime + towLogRecord.duration;

                        if (towLogRecord.endTime > lastEndTime)
                        {
                            lastEndTime = towLogRecord.endTime;
                        }
                    }

                    TimeSpan averageTowTime = TimeSpan.FromSeconds(totalTowTime.TotalSeconds / towLogRecordsSortByLead.Count);

                    Summary.AddRow(new Report.Table.Row(new string[]
                    {
                            "",
                            lastEndTime.ToString("yyyy-MM-dd HH:mm"),
                            ((int)totalTowTime.TotalHours).ToString("00") + totalTowTime.ToString("\\:mm\\:ss"),
                            averageTowTime.ToString("hh\\:mm\\:ss"),
                            towLogRecordsSortByLead.Count.ToString(),
                    }));

                    report.AddTable(Summary);
                }
            }

            // get full report
            else
            {
                report = GetFullReport(reportTypeID, snapshotDate, filter);
            }

            return report;
        }

        #endregion Report Contents

        private sealed class MovementScheduleRow
        {
            public UserAircraft Aircraft { get; private set; }

            public DateTime Date { get; private set; }

            public uint FacilityID { get; private set; }

            public DateTime? TimeIn { get; private set; }

            public DateTime? TimeOut { get; private set; }

            public MovementScheduleRow(UserAircraft aircraft, DateTime date, uint facilityID, DateTime? timeIn, DateTime? timeOut)
            {
                Aircraft = aircraft;
                Date = date;
                FacilityID = facilityID;
                TimeIn = timeIn;
                TimeOut = timeOut;
            }
        }
    }
}
