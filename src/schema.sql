CREATE SCHEMA IF NOT EXISTS current;

-- Nhân viên: mã nhân viên và tài khoản đăng nhập.
CREATE TABLE IF NOT EXISTS current.dmnhanvien (
    manv text PRIMARY KEY,
    taikhoan text UNIQUE
);

-- Tham số: cks.url, emr.url, emr.username, emr.password, emr.hospitalcode.
CREATE TABLE IF NOT EXISTS current.thamso (
    ma text PRIMARY KEY,
    giatri text
);
