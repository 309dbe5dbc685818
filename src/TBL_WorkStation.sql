-- Workstations of the monitoring system; UtilityHelper.GetRDSIP reads the IP address of type 23.
CREATE TABLE TBL_WorkStation
(
    WorkStationType INT NOT NULL,
    IPAddress VARCHAR(64) NULL
)
