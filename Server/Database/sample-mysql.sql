-- Sample database of the start exe, on MariaDB/MySQL (mysql < this file, as the server's root).
DROP DATABASE IF EXISTS bmsample;
DROP USER IF EXISTS 'bmsample'@'localhost';
DROP USER IF EXISTS 'bmsample'@'%';
CREATE DATABASE bmsample;
CREATE USER 'bmsample'@'localhost' IDENTIFIED BY 'bmsample';
CREATE USER 'bmsample'@'%' IDENTIFIED BY 'bmsample';
GRANT ALL ON bmsample.* TO 'bmsample'@'localhost';
GRANT ALL ON bmsample.* TO 'bmsample'@'%';
USE bmsample;

CREATE TABLE customers (
  id INTEGER AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(50) NOT NULL,
  city VARCHAR(50),
  created TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE orders (
  id INTEGER AUTO_INCREMENT PRIMARY KEY,
  customer_id INTEGER NOT NULL,
  ordered DATE NOT NULL,
  amount DECIMAL(10,2) NOT NULL CHECK (amount >= 0),
  FOREIGN KEY (customer_id) REFERENCES customers (id)
);

CREATE TABLE users (
  login VARCHAR(30) PRIMARY KEY,
  password VARCHAR(30) NOT NULL
);

INSERT INTO customers (name, city) VALUES ('Alpha Trading', 'Brno'), ('Beta Works', 'Praha'), ('Gamma Foods', 'Brno');
INSERT INTO orders (customer_id, ordered, amount) VALUES
  (1, '2024-01-10', 120.50), (1, '2024-02-11', 80.00), (2, '2024-02-15', 310.25), (3, '2024-03-01', 45.00);
CREATE PROCEDURE count_orders(IN CustomerId INTEGER, OUT Total INTEGER)
  SELECT COUNT(*) INTO Total FROM orders WHERE customer_id = CustomerId;

INSERT INTO users (login, password) VALUES ('demo', 'demo');
