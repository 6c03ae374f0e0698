-- Stand-in for the Dentrix database: the few admin views that the gathering pass reads,
-- as tables, with sample rows dated relative to the day it is loaded.
-- Load as the postgres superuser: psql -f dentrix.sql
SET client_min_messages = warning;
DROP DATABASE IF EXISTS dentrix;
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'DENTRIX_USER_NAME') THEN
    CREATE ROLE "DENTRIX_USER_NAME" LOGIN PASSWORD '<DENTRIX_PASSWORD>';
  END IF;
END $$;
CREATE DATABASE dentrix;
\connect dentrix
CREATE SCHEMA admin;
GRANT USAGE ON SCHEMA admin TO "DENTRIX_USER_NAME";
ALTER DEFAULT PRIVILEGES IN SCHEMA admin GRANT SELECT ON TABLES TO "DENTRIX_USER_NAME";

CREATE TABLE admin.v_provider (provid varchar(10) PRIMARY KEY, hygienist int NOT NULL);
CREATE TABLE admin.v_patient (patid int PRIMARY KEY, provid varchar(10), referral_id varchar(10), first_visit date);
CREATE TABLE admin.v_appt (patid int, provid varchar(10), appt_date date, broken int NOT NULL);
-- status: C completed, TP treatment planned (presented)
CREATE TABLE admin.v_proclog (patid int, provid varchar(10), proc_date date, proc_code varchar(10),
  category varchar(4), amount numeric(12,2), status varchar(2));
CREATE TABLE admin.v_adjustment (patid int, provid varchar(10), adj_date date, proc_code varchar(10),
  category varchar(4), amount numeric(12,2));
CREATE TABLE admin.v_payment (patid int, provid varchar(10), pay_date date, amount numeric(12,2), insurance int NOT NULL);

INSERT INTO admin.v_provider VALUES ('DR1', 0), ('DR2', 0), ('HYG1', 1);
INSERT INTO admin.v_patient VALUES
  (1, 'DR1', 'REF1', CURRENT_DATE), (2, 'DR2', 'REF2', CURRENT_DATE - 400), (3, 'HYG1', 'REF1', CURRENT_DATE);
INSERT INTO admin.v_appt VALUES
  (1, 'DR1', CURRENT_DATE, 0), (2, 'DR2', CURRENT_DATE, 0), (3, 'HYG1', CURRENT_DATE, 1), (1, 'DR1', CURRENT_DATE - 400, 0);
INSERT INTO admin.v_proclog VALUES
  (1, 'DR1', CURRENT_DATE, 'D2391', '3', 150, 'C'),
  (1, 'HYG1', CURRENT_DATE, 'D1110', '2', 80, 'C'),
  (2, 'DR2', CURRENT_DATE, 'D0120', '1', 50, 'C'),
  (3, 'HYG1', CURRENT_DATE - 400, 'D1110', '2', 80, 'C'),
  (1, 'DR1', CURRENT_DATE, 'D2740', '9', 1200, 'TP'),
  (2, 'DR2', CURRENT_DATE, 'D2391', '3', 300, 'TP');
INSERT INTO admin.v_adjustment VALUES
  (1, 'DR1', CURRENT_DATE, 'D2391', '3', -20), (2, 'DR2', CURRENT_DATE, NULL, NULL, -10);
INSERT INTO admin.v_payment VALUES
  (1, 'DR1', CURRENT_DATE, 100, 1), (2, 'DR2', CURRENT_DATE, 40, 0), (1, 'DR1', CURRENT_DATE - 400, 999, 0);
