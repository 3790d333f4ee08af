-- Stand-in for the analysis platform's database (the platform itself can't be had here).
-- It creates <prefix>_central, <prefix>_local and <prefix>_mngt with only the tables and columns
-- that the program's SQL reads, and rows for one application, named as the prefix, with two
-- snapshots: id 2 (previous) and id 3 (current). PostgreSQL computes every check from these rows.
-- Load with psql: -v prefix=app -v delivery=<folder holding the delivery tool's reports>
set client_min_messages = warning;
\set central :prefix _central
\set local :prefix _local
\set mngt :prefix _mngt
drop schema if exists :"central", :"local", :"mngt" cascade;
create schema :"central";
create schema :"local";
create schema :"mngt";

set search_path = :"central";
create table dss_snapshots (snapshot_id int, application_id int, snapshot_name varchar(255));
create table dss_object_types (object_type_id int, object_type_name varchar(255));
create table dss_objects (object_id int, object_name varchar(255), object_full_name varchar(1000), object_type_id int);
create table dss_object_info (object_id int, snapshot_id int);
create table dss_translation_table (object_id int, site_object_id int);
create table adgv_cost_statuses (object_id int, snapshot_id int, change_type int);
create table dss_module_links (snapshot_id int, module_id int, object_id int);
create table dss_links (previous_object_id int, next_object_id int, link_type_id int);
create table dss_link_info (snapshot_id int, previous_object_id int, next_object_id int, link_type_id int);
create table dss_metric_results (object_id int, snapshot_id int, metric_id int, metric_value_index int, metric_num_value numeric);
create table csv_quality_tree (metric_id int, metric_name varchar(255), m_weight int, t_criterion_id int, t_criterion_name varchar(255), b_criterion_name varchar(255));
create table dss_metric_type_trees (metric_id int, metric_parent_id int, metric_critical int);
create table dss_snapshot_ranking (snapshot_id int, object_id int, business_criterion_id int, violation_index numeric);
create table dss_object_exceptions (object_id int, metric_id int, first_snapshot_id int);
create table dss_source_texts (application_id int, source_path varchar(1000));
create table csv_portf_tree (snapshot_id int, module_id int, module_name varchar(255));
create table csv_quantity_val (snapshot_id int, context_id int, measure_id int, meas_value numeric);

-- Application object 3 and its module 4; snapshot 1 was taken and purged before these two.
insert into dss_snapshots values (2, 3, 'V1 snapshot'), (3, 3, 'V2 snapshot');
insert into dss_object_types values (-102, 'Application'), (-103, 'Module'), (1001, 'SQL Server Database'),
  (1002, 'Cobol Program'), (1003, 'SQL Table'), (1004, 'Cobol CopyBook'), (1005, 'Java Class'),
  (30001, 'Data Function'), (30002, 'Transaction'), (30003, 'Screen');
insert into dss_objects values (3, :'prefix', :'prefix', -102), (4, 'Main module', 'Main module', -103),
  (501, 'PRODDB', 'PRODSRV.PRODDB', 1001),
  (401, 'PGM_ORDER', 'COBOL.PGM_ORDER', 1002), (402, 'PGM_INVOICE', 'COBOL.PGM_INVOICE', 1002),
  (403, 'TBL_CUSTOMER', 'PRODDB.TBL_CUSTOMER', 1003), (404, 'PGM_PAYMENT', 'COBOL.PGM_PAYMENT', 1002),
  (405, 'PGM_REFUND', 'COBOL.PGM_REFUND', 1002), (406, 'PGM_BILLING', 'COBOL.PGM_BILLING', 1002),
  (407, 'PGM_BILLING', 'COBOL.PGM_BILLING', 1002), (408, 'ORDREC', 'COBOL.ORDREC', 1004),
  (301, 'TXN_ORDER', 'TXN_ORDER', 30002), (302, 'TXN_SHARED', 'TXN_SHARED', 30002), (303, 'TXN_PAYMENT', 'TXN_PAYMENT', 30002),
  (601, 'Order entry', 'Order entry', 30002), (602, 'Order entry', 'Order entry', 30002), (603, 'Invoice entry', 'Invoice entry', 30002),
  (701, 'ORDER_SCREEN', 'SCREENS.ORDER_SCREEN', 30003), (702, 'INVOICE_SCREEN', 'SCREENS.INVOICE_SCREEN', 30003);
insert into dss_object_info values (501, 2), (501, 3), (401, 2), (401, 3), (402, 2), (402, 3);
insert into dss_translation_table values (401, 5401), (402, 5402), (403, 5403);

-- Check 7: objects added (1), deleted (2) and modified (3) in the current snapshot; PGM_BILLING
-- was dropped (407) and added again (406).
insert into dss_module_links values (2, 4, 3), (3, 4, 3);
insert into dss_links select 4, o, 3 from unnest(array[401, 402, 403, 404, 405, 406, 407, 408]) o;
insert into adgv_cost_statuses values (402, 3, 3), (403, 3, 3), (404, 3, 1), (405, 3, 2), (406, 3, 1), (407, 3, 2), (408, 3, 1);

-- Checks 11 and 15: transactions and their objects (links of both snapshots; PGM_REFUND, deleted,
-- is linked in the previous one only). TXN_ORDER is MODIFIED with the unchanged PGM_ORDER,
-- TXN_PAYMENT holds an added and a deleted object, TXN_SHARED holds TBL_CUSTOMER.
insert into dss_link_info values (2, 301, 401, 11004), (2, 302, 403, 11004), (2, 303, 405, 11004),
  (3, 301, 401, 11004), (3, 301, 402, 11004), (3, 302, 403, 11004), (3, 303, 404, 11004);
insert into dss_snapshot_ranking select s, o, c, 2 from unnest(array[2, 3]) s, unnest(array[401, 403, 404]) o, unnest(array[60013, 60014, 60016]) c;
insert into dss_metric_results values (301, 3, 10312, 0, 6), (302, 3, 10312, 0, 4), (303, 3, 10302, 0, 5),
  (301, 2, 10302, 0, 6), (302, 2, 10312, 0, 4), (303, 2, 10322, 0, 5);

-- Check 9.1: 'Order entry' was dropped (601) and added again (602) on the same screen.
insert into dss_links values (601, 701, 11002), (602, 701, 11002), (603, 702, 11002);
insert into dss_metric_results values (601, 3, 10322, 0, 4), (602, 3, 10302, 0, 4), (603, 3, 10302, 0, 3);

-- Checks 10.1 to 10.6: health factor grades of the application; security drops by 10%.
insert into dss_metric_results values (3, 2, 60011, 0, 3.10), (3, 3, 60011, 0, 3.12), (3, 2, 60012, 0, 3.00), (3, 3, 60012, 0, 3.05),
  (3, 2, 60013, 0, 2.90), (3, 3, 60013, 0, 2.95), (3, 2, 60014, 0, 3.20), (3, 3, 60014, 0, 3.18),
  (3, 2, 60016, 0, 3.00), (3, 3, 60016, 0, 2.70), (3, 2, 60017, 0, 3.05), (3, 3, 60017, 0, 3.02);

-- Check 8: two quality rules; violations of 7101 fall from 200 to 100. Check 16.1: metric 7103
-- is new in the current snapshot and 7104 is lost from the previous one.
insert into csv_quality_tree values (7101, 'Avoid GOTO statements', 5, 61001, 'Programming Practices', 'Robustness'),
  (7102, 'Avoid empty catch blocks', 3, 61001, 'Programming Practices', 'Robustness');
insert into dss_metric_type_trees values (7101, 61001, 1), (7102, 61001, 0);
insert into dss_metric_results values (4, 2, 7101, 1, 200), (3, 2, 7101, 0, 2.10), (4, 2, 7101, 2, 1000),
  (4, 3, 7101, 1, 100), (3, 3, 7101, 0, 2.60), (4, 3, 7101, 2, 1000),
  (4, 2, 7102, 1, 20), (3, 2, 7102, 0, 3.00), (4, 2, 7102, 2, 500),
  (4, 3, 7102, 1, 22), (3, 3, 7102, 0, 2.90), (4, 3, 7102, 2, 500),
  (4, 3, 7103, 1, 5), (4, 2, 7104, 1, 7);

-- Checks 13.1 and 13.2: objects excluded from rule 7101 since snapshot 1.
insert into dss_object_exceptions values (401, 7101, 1), (402, 7101, 1);

-- Check 6: source files analysed for the application.
insert into dss_source_texts select 3, p from unnest(array['/src/cobol/PGM_ORDER.cbl', '/src/cobol/PGM_INVOICE.cbl',
  '/src/cobol/ORDREC.cpy', '/src/cobol/CUSTREC.cpy', '/src/java/OrderService.java', '/src/java/ReportJob.java']) p;

-- Checks 1, 3 and 4: lines of code (measure 10151) per technology module.
insert into csv_portf_tree values (2, 11, 'Cobol'), (2, 12, 'Java'), (3, 11, 'Cobol'), (3, 12, 'Java'), (3, 13, 'SQL');
insert into csv_quantity_val values (2, 11, 10151, 1000), (2, 12, 10151, 5000), (3, 11, 10151, 1400), (3, 12, 10151, 5000), (3, 13, 10151, 300);

-- Check 17.1: AEFP (function point measures) and AETP (measure 10470) of the application.
insert into csv_quantity_val values (3, 3, 10302, 40), (3, 3, 10312, 20), (3, 3, 10470, 90), (2, 3, 10302, 30), (2, 3, 10470, 80);

set search_path = :"local";
create table cdt_objects (object_id int, object_name varchar(255), object_fullname varchar(1000), object_type_str varchar(255));
create table objfulnam (idobj int, fullname varchar(1000));
create table ctt_link_decode_type (link_type_hi int, link_type_lo int, link_type_str varchar(255));
create table acc (idacc int, idclr int, idcle int, idpro int, acctyphi int, acctyplo int, prop int);
create table csv_file_objects (object_id int, file_path varchar(1000));
create table ctt_object_applications (object_id int, properties int);
create table ctt_object_parents (object_id int, parent_id int);
create table ctv_links (caller_id int, called_id int);
create table dss_transaction (object_id int, form_id int, cal_mergeroot_id int, cal_flags int, tf_ex int);
create table dss_transactiondetails (object_id int, child_id int);

insert into cdt_objects values (5401, 'PGM_ORDER', 'COBOL.PGM_ORDER', 'Cobol Program'), (5402, 'PGM_INVOICE', 'COBOL.PGM_INVOICE', 'Cobol Program'),
  (5403, 'TBL_CUSTOMER', 'PRODDB.TBL_CUSTOMER', 'SQL Table'), (5410, 'OrderService', 'com.shop.OrderService', 'Java Class'),
  (5411, 'place', 'com.shop.OrderService.place', 'Java Method'), (5412, 'ReportJob', 'com.shop.ReportJob', 'Java Class'),
  (5420, 'ORDREC', 'COBOL.ORDREC', 'Cobol CopyBook');
insert into ctt_object_applications select object_id, 0 from cdt_objects;
insert into ctt_object_parents values (5411, 5410);
insert into csv_file_objects values (5401, '/src/cobol/PGM_ORDER.cbl'), (5402, '/src/cobol/PGM_INVOICE.cbl'), (5420, '/src/cobol/ORDREC.cpy'),
  (5410, '/src/java/OrderService.java'), (5411, '/src/java/OrderService.java'), (5412, '/src/java/ReportJob.java');

-- Check 5: ten dynamic links of the project, one of them valid but not reviewed yet.
insert into objfulnam values (9001, 'COBOL project');
insert into ctt_link_decode_type values (0, 1, 'callLink');
insert into acc select g, 5401, 5402, 9001, 0, 1, case when g = 1 then 1 else 32769 end from generate_series(1, 10) g;

-- Transactions: 101 forms that all use TBL_CUSTOMER (its shared counter is 101), one on
-- PGM_ORDER and OrderService.place, and four empty ones (tf_ex = 0).
insert into cdt_objects select 10000 + g, 'FORM_' || g, 'FORMS.FORM_' || g, 'Cobol Transaction' from generate_series(1, 106) g;
insert into dss_transaction select 20000 + g, 10000 + g, 0, 0, case when g > 102 then 0 else 4 end from generate_series(1, 106) g;
insert into dss_transactiondetails select 20000 + g, 5403 from generate_series(1, 101) g;
insert into dss_transactiondetails values (20102, 5401), (20102, 5411);

set search_path = :"mngt";
create table cms_pref_sources (serverpath varchar(1000));
create table cms_portf_version (object_id int, object_name varchar(255));
create table cms_portf_application (object_id int, object_name varchar(255), version_id int);
insert into cms_pref_sources values (:'delivery');
insert into cms_portf_version values (1, 'V1'), (2, 'V2');
insert into cms_portf_application values (3, :'prefix', 2);
