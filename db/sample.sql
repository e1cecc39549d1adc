-- A short sample to try the page with: company COR0000001, user 1 (admin), a segment on each exchange, clients
insert into tbl_master_contact values
    ('EMA0000001', null, 'Asha', null, 'Rao', null, null, null, null, null),
    ('CLA0000001', 'C001', 'Ravi', 'K', 'Mehta', 'ABCDE1234F', '9820000001', 'ravi@example.com', '123412341234', '12 Marine Drive, Mumbai'),
    ('CLA0000002', 'C002', 'Sunita', null, 'Shah', 'BCDEF2345G', '9820000002', 'sunita@example.com', '234523452345', '4 Park Street, Kolkata'),
    ('CLA0000003', 'C003', 'Imran', null, 'Khan', null, '9820000003', 'imran@example.com', '345634563456', '7 MG Road, Pune');
insert into tbl_master_user values (1, 'admin', 'EMA0000001');
insert into tbl_master_companyExchange values
    (1, 'COR0000001', 'NSE - CM', '90001'), (2, 'COR0000001', 'BSE - CM', '3001'),
    (3, 'COR0000001', 'MCX - COMM', '45001'), (4, 'COR0000001', 'MCXSX - CM', '8001');
insert into tbl_master_contactExchange
select c, s, current_date from unnest(array['CLA0000001', 'CLA0000002', 'CLA0000003']) c, generate_series(1, 4) s;
