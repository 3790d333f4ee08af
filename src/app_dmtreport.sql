-- Table of this program: the stored alert reports of the delivery tool (check 14.1).
-- Create it in the schema named by the app setting SchemaName (App.config).
CREATE TABLE IF NOT EXISTS app_dmtreport (
    id serial PRIMARY KEY,
    appname varchar(255) NOT NULL,
    json text NOT NULL
);
