-- Sample database of the start exe, on PostgreSQL (psql -v ON_ERROR_STOP=1 -f this file, as the server's superuser).
SET client_min_messages = warning;
DROP DATABASE IF EXISTS bmsample;
DROP ROLE IF EXISTS bmsample;
CREATE ROLE bmsample LOGIN PASSWORD 'bmsample';
CREATE DATABASE bmsample OWNER bmsample;
\connect bmsample
SET ROLE bmsample;

CREATE TABLE customers (
  id SERIAL PRIMARY KEY,
  name VARCHAR(50) NOT NULL,
  city VARCHAR(50),
  created TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE orders (
  id SERIAL PRIMARY KEY,
  customer_id INTEGER NOT NULL REFERENCES customers (id),
  ordered DATE NOT NULL,
  amount NUMERIC(10,2) NOT NULL CHECK (amount >= 0)
);

CREATE TABLE users (
  login VARCHAR(30) PRIMARY KEY,
  password VARCHAR(30) NOT NULL
);

INSERT INTO customers (name, city) VALUES ('Alpha Trading', 'Brno'), ('Beta Works', 'Praha'), ('Gamma Foods', 'Brno');
INSERT INTO orders (customer_id, ordered, amount) VALUES
  (1, '2024-01-10', 120.50), (1, '2024-02-11', 80.00), (2, '2024-02-15', 310.25), (3, '2024-03-01', 45.00);
INSERT INTO users (login, password) VALUES ('demo', 'demo');
