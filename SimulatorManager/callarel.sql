-- The callarel database that SimulatorManager reads and writes (PostgreSQL).
CREATE TABLE ship (
    ship_id integer PRIMARY KEY,
    ship_code text,
    ship_name text,
    updated_xml_release_id uuid,
    updated_release_timestamp timestamp,
    moc_id integer,
    decommissioned_date timestamp,
    is_working_config_published boolean NOT NULL
);

CREATE TABLE configuration_xml_release (
    xml_release_id uuid PRIMARY KEY,
    ship_id integer NOT NULL REFERENCES ship (ship_id),
    release_timestamp timestamp NOT NULL,
    released_by_user text,
    release_description text,
    configuration_xml text,
    acq_machine_name text,
    release_delta_xml text
);

CREATE TABLE template_type (
    template_type_id integer PRIMARY KEY,
    template_type_name text,
    template_type_desc text,
    template_model_type text,
    template_model_assembly text,
    template_viewmodel_type text,
    template_viewmodel_assembly text
);

CREATE TABLE template (
    template_id uuid PRIMARY KEY,
    template_type_id integer NOT NULL REFERENCES template_type (template_type_id),
    ship_id integer NOT NULL REFERENCES ship (ship_id),
    template_name text,
    template_xml text,
    needs_review boolean NOT NULL,
    owner_role_id uuid,
    last_used_date timestamp,
    rec_end_date timestamp,
    comment text,
    description text,
    keywords text,
    owner_id uuid,
    other_permission_id integer
);

CREATE TABLE message (
    message_id bigint PRIMARY KEY,
    "timestamp" timestamp NOT NULL,
    message_definition_id uuid NOT NULL,
    message_value text
);

INSERT INTO template_type (template_type_id, template_type_name) VALUES (6, 'Simulator');
