-- MySQL/MariaDB tables that Weldatix.Data reads and writes: the event log (EventLogger, Event)
-- and the statistics (StatisticsManager). Load it into the schema named in the "dbase" section.
CREATE TABLE IF NOT EXISTS log (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  application_id int NOT NULL DEFAULT 0,
  source text,
  type int(11) NOT NULL DEFAULT 1,
  dt_ins timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP,
  message text
);

CREATE TABLE IF NOT EXISTS stats_var (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name varchar(100) NOT NULL,
  description varchar(255),
  type char(1) NOT NULL
);

CREATE TABLE IF NOT EXISTS stats_var_val_i (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  dt datetime NOT NULL,
  var_id int NOT NULL,
  val int
);

CREATE TABLE IF NOT EXISTS stats_var_val_d (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  dt datetime NOT NULL,
  var_id int NOT NULL,
  val double
);

CREATE TABLE IF NOT EXISTS stats_var_val_s (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  dt datetime NOT NULL,
  var_id int NOT NULL,
  val varchar(255)
);
