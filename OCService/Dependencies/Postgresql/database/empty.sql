-- Schema of the empty occupancycounter database (before DataStoreSvc.UpgradeDb); empty.dump is made from it:
-- createdb -T template0 occupancycounter && psql -d occupancycounter -f empty.sql && pg_dump -Fc -f empty.dump occupancycounter
CREATE EXTENSION IF NOT EXISTS pgcrypto WITH SCHEMA public;

CREATE TABLE public.videoxpert (
    id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    "timestamp" timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    host text,
    port int4 NOT NULL,
    username text,
    password text
);

CREATE TABLE public.regions (
    id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    "timestamp" timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    name text,
    max_occupancy int4 NOT NULL
);

CREATE TABLE public.cameras (
    id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    "timestamp" timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    host text,
    port int4 NOT NULL,
    vx_device_id text,
    username text,
    password text
);

CREATE TABLE public.counters (
    id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    "timestamp" timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    analytic_id text,
    direction text,
    name text,
    camera_fk uuid REFERENCES public.cameras (id) ON DELETE CASCADE
);

CREATE TABLE public.counter_enrollments (
    id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    "timestamp" timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    region_fk uuid REFERENCES public.regions (id) ON DELETE CASCADE,
    counter_fk uuid REFERENCES public.counters (id) ON DELETE CASCADE
);

CREATE TABLE public.thresholds (
    id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    "timestamp" timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    region_fk uuid REFERENCES public.regions (id) ON DELETE CASCADE,
    name text,
    threshold int4 NOT NULL,
    direction text
);

CREATE TABLE public.occupancy_logs (
    id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    "timestamp" timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    occupancy int4 NOT NULL,
    total_in int8 NOT NULL,
    total_out int8 NOT NULL,
    region_fk uuid REFERENCES public.regions (id) ON DELETE CASCADE
);
CREATE INDEX occupancy_logs_region_timestamp ON public.occupancy_logs (region_fk, "timestamp");
